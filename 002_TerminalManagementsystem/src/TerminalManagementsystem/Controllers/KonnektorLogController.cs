/*
 * Fetches log entries from a connector's management interface, converts them into KonnektorLog
 * rows, pages them for display, and exports the most recent fetch as a zipped CSV file. Index
 * checks the package licence and the user's Konnektoren.Read right, then loads the connector
 * context. It turns the form's checkbox strings into filter values. On a first load or an explicit
 * reload, it logs in through one of three vendor-specific client libraries, chosen by the stored
 * product vendor ID. Each branch maps its own entry shape onto KonnektorLog and appends the result
 * to the static _logEntries list. Later page requests and ExportLogs read that same list without
 * contacting the connector again.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection.Metadata;
using Microsoft.Extensions.Configuration;
using System.Text.Json.Nodes;
using System.IO.Compression;
using System.IO;
using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// MVC controller with the log list view and the CSV export. Both actions share the static list
    /// below.
    /// </summary>
    public class KonnektorLogController : Controller
    {
        /// <summary>
        /// Database context used for the connector records, permissions, licence data and
        /// configurable parameters.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Passed to the licence check in Index.
        /// </summary>
        private IConfiguration _configuration;

        public KonnektorLogController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Shared by every instance of the controller and every request in the process. It is null
        /// until the first fetching call to Index. It is replaced with a new list on each fetch and
        /// filled only there. Index paging and ExportLogs only read it.
        /// </summary>
        static List<KonnektorLog> _logEntries;

        /// <summary>
        /// Delegates to MasterData.getGrantedFunctionList. Index only checks whether the returned
        /// list contains "Konnektoren.Read".
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData masterData = new MasterData(_context);

            return await masterData.getGrantedFunctionList(user);
        }

        /// <summary>
        /// Starts from 30000, which is also passed as the default to Parameters.GetParameter. If
        /// the stored KonnektorAPITimeout text is not a valid integer, TryParse fails and 30000 is
        /// kept. The value goes straight to the client's CreateClient.
        /// </summary>
        private async Task<int> apiTimeout()
        {
            int timeout = 30000;

            string apiTimeoutString = await Parameters.GetParameter(_context, "KonnektorAPITimeout", timeout.ToString(), timeout.ToString());

            int i = 0;
            if (int.TryParse(apiTimeoutString, out i))
            {
                timeout = i;
            }

            return timeout;
        }

        /// <summary>
        /// Converts to UTC, then takes whole seconds since the Unix epoch, with truncating integer
        /// division. Values from DateTime.Parse have Unspecified kind, so ToUniversalTime treats
        /// them as local server time. Example: a UTC time 90.9 seconds after the epoch gives 90.
        /// Only the first vendor branch uses this conversion.
        /// </summary>
        private static long DateTimeToUnixTimestamp(DateTime dateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            long unixTimeStampInTicks = (dateTime.ToUniversalTime() - unixStart).Ticks;
            return unixTimeStampInTicks / TimeSpan.TicksPerSecond;
        }

        #region Log

        /// <summary>
        /// Returns the view with one page of KonnektorLog rows. Checkbox parameters arrive as "on"
        /// or null. pageNumber 0 or reload=true triggers a new fetch from the connector. Any other
        /// page number only re-slices the list already held in _logEntries.
        /// </summary>
        public async Task<IActionResult> Index(int pageSize, int pageNumber, int? konnektorid, string Suchstring, string ShowInfo, string ShowWarning, string ShowError, string ShowFatal, string TypeOP, string TypeSEC, string TypePERF, string NameSystem, string NameVsdm, bool? reload, string DatumVon, string ZeitVon, string DatumBis, string ZeitBis)
        {
            // prüfe Lizenz
            (int maxPakete, int freiePakete) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

            // Both counts being zero is treated as having no licence for the Konnektor package, so
            // the user is sent back to the home page.
            if (maxPakete == 0 && freiePakete == 0)
            {
                return RedirectToAction("Index", "Home");
            }

            // The name may be null for an anonymous request. It is passed on unchanged.
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);

            // Without the read right the request goes to the login action rather than to an error
            // view.
            if (!berechtigungen.Contains("Konnektoren.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            KonnektorKontext context = null;

            if (konnektorid.HasValue)
            {
                // The Include is needed because Bezeichnung, IPAddress, Benutzer and Passwort are
                // all read from the related Konnektor later on.
                context = await _context.KonnektorKontext.Include(c => c.Konnektor).Where(c => c.KonnektorId == konnektorid).FirstOrDefaultAsync();
            }
            ViewBag.Broadview = true;
            ViewBag.Berechtigung = berechtigungen;

            List<KonnektorLog> logs = new List<KonnektorLog>();

            // With no id, or no matching context, an empty list is rendered. In that case none of
            // the filter or paging ViewBag values are set.
            if (context == null)
            {
                return View(logs);
            }

            // Stored before the first branch wraps Suchstring in percent signs, so the view shows
            // the text the user typed.
            ViewBag.Suchstring = Suchstring;
            ViewBag.Konnektorid = konnektorid;
            ViewBag.Bezeichnung = context.Konnektor.Bezeichnung;

            // Missing bounds default to the last 24 hours at minute precision. Example: a call at
            // 14:30 searches from 14:30 yesterday to 14:30 today.
            if (DatumVon == null) { DatumVon = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"); }
            if (ZeitVon == null) { ZeitVon = DateTime.Now.AddDays(-1).ToString("HH:mm"); }
            if (DatumBis == null) { DatumBis = DateTime.Now.ToString("yyyy-MM-dd"); }
            if (ZeitBis == null) { ZeitBis = DateTime.Now.ToString("HH:mm"); }
            ViewBag.DatumVon = DatumVon; ViewBag.ZeitVon = ZeitVon;
            ViewBag.DatumBis = DatumBis; ViewBag.ZeitBis = ZeitBis;

            // Each date and time are joined as "yyyy-MM-dd HH:mm" and parsed with the current
            // culture. A value that cannot be parsed throws out of the action.
            DateTime dateTimeFrom = DateTime.Parse(DatumVon + " " + ZeitVon);
            DateTime dateTimeTo = DateTime.Parse(DatumBis + " " + ZeitBis);

            // An unchecked HTML checkbox is simply absent from the request. If no severity is set
            // at all, errors and fatal entries are shown by default. This also guarantees that at
            // least one severity survives the local filters further down.
            if (ShowInfo == null && ShowWarning == null && ShowError == null && ShowFatal == null)
            {
                ShowError = "on";
                ShowFatal = "on";
            }

            // These flags let the view re-render the checkboxes in their current state, including
            // any defaults set just above.
            if (ShowInfo == "on") { ViewBag.ShowInfo = true; } else { ViewBag.ShowInfo = false; };
            if (ShowWarning == "on") { ViewBag.ShowWarning = true; } else { ViewBag.ShowWarning = false; };
            if (ShowError == "on") { ViewBag.ShowError = true; } else { ViewBag.ShowError = false; };
            if (ShowFatal == "on") { ViewBag.ShowFatal = true; } else { ViewBag.ShowFatal = false; };

            // When no log type is chosen, the operational type is selected.
            if (TypeOP == null && TypeSEC == null && TypePERF == null)
            {
                TypeOP = "on";
            }

            if (TypeOP == "on") { ViewBag.TypeOP = true; } else { ViewBag.TypeOP = false; };
            if (TypeSEC == "on") { ViewBag.TypeSEC = true; } else { ViewBag.TypeSEC = false; };
            if (TypePERF == "on") { ViewBag.TypePERF = true; } else { ViewBag.TypePERF = false; };

            // When no protocol name is chosen, the system protocol is selected.
            if (NameSystem == null && NameVsdm == null)
            {
                NameSystem = "on";
            }

            if (NameSystem == "on") { ViewBag.NameSystem = true; } else { ViewBag.NameSystem = false; };
            if (NameVsdm == "on") { ViewBag.NameVsdm = true; } else { ViewBag.NameVsdm = false; };

            // Only this block contacts the connector. Example: pageNumber=3 without reload skips
            // it and pages the list from the last fetch.
            if (pageNumber == 0 || (reload.HasValue && reload.Value))
            {
                pageNumber = 1;

                // The list is replaced before the vendor is known. After a failed login, an error
                // status or an unsupported vendor it therefore stays empty, and the old results
                // are gone.
                _logEntries = new List<KonnektorLog>();

                // The vendor ID stored for this connector decides which client library and which
                // mapping are used.
                String providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == context.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                // The first two vendor IDs share the same client library and mapping.
                if ((providerId == KonnektorProvider.getProviderIdSecunet()) || (providerId == KonnektorProvider.getProviderIdeHex()))
                {
                    SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(context.Konnektor.IPAddress);

                    // The client must be created with the timeout before login, because every
                    // later call goes through it.
                    capi.CreateClient(await apiTimeout());

                    // On failure the reason phrase is requested with true; after a failed search,
                    // false is passed instead.
                    bool success = await capi.BenutzerAnmelden(context.Konnektor.Benutzer, context.Konnektor.Passwort);

                    if (success)
                    {
                        try
                        {
                            // The checked severities are sent as a string of letters. Example: the
                            // default Error plus Fatal gives "EF".
                            string severities = "";

                            if (ShowInfo == "on")
                            {
                                severities = severities + "I";
                            }
                            if (ShowWarning == "on")
                            {
                                severities = severities + "W";
                            }
                            if (ShowError == "on")
                            {
                                severities = severities + "E";
                            }
                            if (ShowFatal == "on")
                            {
                                severities = severities + "F";
                            }

                            // Only one type is sent. SEC wins over PERF, and OP is used otherwise,
                            // even if several boxes are ticked.
                            string type = "OP";

                            if (TypeSEC == "on")
                            {
                                type = "SEC";
                            }
                            else if (TypePERF == "on")
                            {
                                type = "PERF";
                            }

                            // vsdm wins when both name boxes are ticked.
                            string protocolname = "system";

                            if (NameVsdm == "on")
                            {
                                protocolname = "vsdm";
                            }

                            // The search text is wrapped in percent signs before it is sent.
                            // Example: "TLS" becomes "%TLS%".
                            if (Suchstring != null)
                            {
                                Suchstring = "%" + Suchstring + "%";
                            }

                            List<APISecunetConnector.APIModel.CAPILogEntry> logentries;

                            // The returned status is checked below: 200 means entries are
                            // available, 404 means none were found, and anything else is reported
                            // as an error.
                            int result = await capi.ProtokollDateiSuchen(DateTimeToUnixTimestamp(dateTimeFrom), DateTimeToUnixTimestamp(dateTimeTo), Suchstring, protocolname, type, severities, "false", 25000);

                            if (result == 200)
                            {
                                logentries = capi.GetLogEntries();

                                // Counts the mapped entries so that at most 20000 are kept per
                                // fetch.
                                int z = 0;

                                foreach (APISecunetConnector.APIModel.CAPILogEntry logentry in logentries)
                                {
                                    KonnektorLog log = new KonnektorLog()
                                    {
                                        Severity = logentry.severity,
                                        Logtype = logentry.type + "(" + protocolname + ")",
                                        Timestamp = DateTime.Parse(logentry.timestamp, System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("de-DE")),
                                    };

                                    // The message is a semicolon-separated list of key=value
                                    // pairs. Split always returns at least one element, so the
                                    // length check below always passes.
                                    string[] parameters = logentry.message.Split(';');

                                    if (parameters.Length > 0)
                                    {
                                        foreach (var item in parameters)
                                        {
                                            // Only items containing '=' are inspected for keys.
                                            // Keys are compared trimmed and lower-cased, and only
                                            // the part between the first and second '=' is used as
                                            // the value.
                                            string[] values = item.Split('=');
                                            if (values.Length > 1)
                                            {
                                                if (values[0].Trim().ToLower() == "code")
                                                {
                                                    // int.Parse throws on a non-numeric code. The catch
                                                    // below then reports the message, and the entries
                                                    // mapped so far remain in the list.
                                                    log.Errorcode = int.Parse(values[1]);
                                                }
                                                else if (values[0].Trim().ToLower() == "error")
                                                {
                                                    // A numeric error value becomes the error code;
                                                    // anything else becomes the display text.
                                                    int i;
                                                    bool res = Int32.TryParse(values[1], out i);
                                                    if (res)
                                                    {
                                                        log.Errorcode = i;
                                                    }
                                                    else
                                                    {
                                                        log.Text = values[1];
                                                    }
                                                }
                                                else if (values[0].Trim().ToLower() == "topic")
                                                {
                                                    // topic always overwrites Text, while name only
                                                    // fills Text when nothing has been set yet.
                                                    log.Text = values[1];
                                                }
                                                else if (values[0].Trim().ToLower() == "name" && log.Text == null)
                                                {
                                                    log.Text = values[1];
                                                }
                                            }
                                            // Items are joined with <br/> for the HTML view, and
                                            // ExportLogs turns these back into line feeds. Every
                                            // item is kept, including the ones without '='.
                                            if (item != parameters.Last())
                                            {
                                                log.Parameter = log.Parameter + item + "<br/>";
                                            }
                                            else
                                            {
                                                log.Parameter += item;
                                            }
                                        }
                                    }
                                    _logEntries.Add(log);

                                    z++;
                                    if (z >= 20000)
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (result == 404)
                            {
                                // Status 404 is shown as an informational message rather than as
                                // an error.
                                ViewBag.Message = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": Keine Einträge gefunden!";
                            }
                            else
                            {
                                ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.GetReasonPhrase(false);
                            }

                        }
                        catch (Exception e)
                        {
                            ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + e.Message;
                        }
                    }
                    else
                    {
                        ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else if (providerId == KonnektorProvider.getProviderIdKoCo())
                {

                    // The second vendor uses its own client, which takes DateTime bounds directly
                    // and receives neither severities nor the search text.
                    KoCoConnector.CAPIControllers.CAPIBibliothekKoCo capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(context.Konnektor.IPAddress);

                    capi.CreateClient(await apiTimeout());

                    bool success = await capi.Login(context.Konnektor.Benutzer, context.Konnektor.Passwort);

                    if (success)
                    {
                        // Type mapping: SEC gives sec, but SEC together with the vsdm name gives
                        // err; PERF gives perf; otherwise sys is used.
                        string protocolType = "sys";
                        if (TypeSEC == "on")
                        {
                            protocolType = "sec";
                            if (NameVsdm == "on")
                            {
                                protocolType = "err";
                            }
                        }
                        else if (TypePERF == "on")
                        {
                            protocolType = "perf";
                        }

                        string protocolname = "sys";

                        if (NameVsdm == "on")
                        {
                            protocolname = "vsdm";
                        }

                        // Returns only success or failure. Entries are read afterwards with
                        // GetLogEntries.
                        bool result = await capi.ProtokollDateiSuchen(dateTimeFrom, dateTimeTo, protocolname, protocolType);

                        if (result)
                        {
                            List<KoCoConnector.APIModel.CAPIJsonKoCoProtokolleintragRow> logentries = new();

                            logentries = capi.GetLogEntries();

                            if (logentries.Count == 0)
                            {
                                ViewBag.Message = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": Keine Einträge gefunden!";
                            }
                            else
                            {
                                // Severities are filtered locally by substring. An unchecked box
                                // (null) removes every entry whose severity contains that marker.
                                if (ShowInfo == null)
                                {
                                    logentries = logentries.Where(l => !l.SEVERITY.Contains("INF")).ToList();
                                }
                                if (ShowWarning == null)
                                {
                                    logentries = logentries.Where(l => !l.SEVERITY.Contains("WARN")).ToList();
                                }
                                if (ShowError == null)
                                {
                                    logentries = logentries.Where(l => !l.SEVERITY.Contains("ERR")).ToList();
                                }
                                if (ShowFatal == null)
                                {
                                    logentries = logentries.Where(l => !l.SEVERITY.Contains("FAT")).ToList();
                                }

                                // The search is applied locally on the parameters and the text, as
                                // a case-sensitive substring. No percent signs are added in this
                                // branch.
                                if (Suchstring != null)
                                {
                                    logentries = logentries.Where(l => l.PARAMETERS.Contains(Suchstring) || l.TEXT.Contains(Suchstring)).ToList();
                                }

                                // The filters can empty a non-empty result, so emptiness is
                                // checked again before mapping.
                                if (logentries.Count == 0)
                                {
                                    ViewBag.Message = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": Keine Einträge gefunden!";
                                }
                                else
                                {
                                    int z = 0;

                                    foreach (KoCoConnector.APIModel.CAPIJsonKoCoProtokolleintragRow logentry in logentries)
                                    {
                                        KonnektorLog log = new KonnektorLog()
                                        {
                                            Severity = logentry.SEVERITY,
                                            Logtype = protocolType + "(" + protocolname + ")",
                                            Timestamp = DateTime.Parse(logentry.TIMESTAMP, System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("de-DE")),
                                            Text = logentry.TEXT,
                                        };

                                        // Unlike the first branch, Text comes straight from the
                                        // entry, and only code or error keys are used from the
                                        // parameters.
                                        string[] parameters = logentry.PARAMETERS.Split(';');

                                        if (parameters.Length > 0)
                                        {
                                            foreach (var item in parameters)
                                            {
                                                string[] values = item.Split('=');
                                                if (values.Length > 1)
                                                {
                                                    // Both keys are parsed as integers with int.Parse.
                                                    // If an entry has both, the later one wins.
                                                    if (values[0].Trim().ToLower() == "code" || values[0].Trim().ToLower() == "error")
                                                    {
                                                        log.Errorcode = int.Parse(values[1]);
                                                    }
                                                }
                                                if (item != parameters.Last())
                                                {
                                                    log.Parameter = log.Parameter + item + "<br/>";
                                                }
                                                else
                                                {
                                                    log.Parameter += item;
                                                }
                                            }
                                        }
                                        _logEntries.Add(log);

                                        z++;
                                        if (z >= 20000)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.GetReasonPhrase(false);
                        }
                    }
                    else
                    {
                        ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else if (providerId == KonnektorProvider.getProviderIdRise())
                {
                    // The third vendor's client takes the search text unwrapped, and severities
                    // are filtered locally afterwards.
                    RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(context.Konnektor.IPAddress);

                    capi.CreateClient(await apiTimeout());

                    bool success = await capi.Login(context.Konnektor.Benutzer, context.Konnektor.Passwort);

                    if (success)
                    {
                        // Protocol mapping: SEC gives security, but SEC together with the vsdm
                        // name falls back to system; PERF gives performance; otherwise system is
                        // used.
                        string protocol = "system";
                        if (TypeSEC == "on")
                        {
                            protocol = "security";
                            if (NameVsdm == "on")
                            {
                                protocol = "system";
                            }
                        }
                        else if (TypePERF == "on")
                        {
                            protocol = "performance";
                        }

                        // The name is konn unless vsdm is ticked.
                        string protocolname = "konn";

                        if (NameVsdm == "on")
                        {
                            protocolname = "vsdm";
                        }

                        bool result = await capi.CommonProtocol(dateTimeFrom, dateTimeTo, protocolname, protocol, Suchstring);

                        if (result)
                        {
                            List<RiseConnector.APIModel.CAPIJsonRiseSystemProtocol> logentries = new();

                            logentries = capi.getSystemProtocol();

                            if (logentries.Count == 0)
                            {
                                ViewBag.Message = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": Keine Einträge gefunden!";
                            }
                            else
                            {
                                // Severity filtering is a substring match on the entry's severity
                                // field, using mixed-case markers such as Info and Warn.
                                if (ShowInfo == null)
                                {
                                    logentries = logentries.Where(l => !l.gematikSeverity.Contains("Info")).ToList();
                                }
                                if (ShowWarning == null)
                                {
                                    logentries = logentries.Where(l => !l.gematikSeverity.Contains("Warn")).ToList();
                                }
                                if (ShowError == null)
                                {
                                    logentries = logentries.Where(l => !l.gematikSeverity.Contains("Error")).ToList();
                                }
                                if (ShowFatal == null)
                                {
                                    logentries = logentries.Where(l => !l.gematikSeverity.Contains("Fatal")).ToList();
                                }

                                if (logentries.Count == 0)
                                {
                                    ViewBag.Message = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": Keine Einträge gefunden!";
                                }
                                else
                                {
                                    int z = 0;

                                    foreach (RiseConnector.APIModel.CAPIJsonRiseSystemProtocol logentry in logentries)
                                    {
                                        KonnektorLog log = new KonnektorLog()
                                        {
                                            Severity = logentry.gematikSeverity,
                                            Logtype = logentry.logtype + "(" + protocolname + ")",
                                            Timestamp = DateTime.Parse(logentry.timeReported, System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag("de-DE")),
                                        };

                                        // The msg field holds JSON with a topic and key/value
                                        // parameters. If anything fails in this step, the raw msg
                                        // becomes the parameter text, for example invalid JSON,
                                        // missing parameters or a non-numeric Error value. In that
                                        // case Text may already hold the topic.
                                        try
                                        {
                                            RiseConnector.APIModel.CAPIJsonRiseSystemProtocolMsg msg = null;

                                            msg = System.Text.Json.JsonSerializer.Deserialize<RiseConnector.APIModel.CAPIJsonRiseSystemProtocolMsg>(logentry.msg);

                                            log.Text = msg.topic;

                                            string parameter = null;
                                            foreach (RiseConnector.APIModel.CAPIJsonRiseSystemProtocolParameter item in msg.parameters)
                                            {
                                                // Here the key must be exactly "Error",
                                                // case-sensitive, unlike the lower-cased checks in
                                                // the other branches.
                                                if (item.key == "Error")
                                                {
                                                    log.Errorcode = int.Parse(item.value);
                                                }

                                                // Each pair is rebuilt as key=value and joined with
                                                // <br/>, matching the format of the other branches.
                                                parameter = parameter + item.key + "=" + item.value;

                                                if (item != msg.parameters.Last())
                                                {
                                                    parameter += "<br/>";
                                                }
                                            }
                                            log.Parameter = parameter;
                                        }
                                        catch (Exception)
                                        {
                                            log.Parameter = logentry.msg;
                                        }

                                        _logEntries.Add(log);

                                        z++;
                                        if (z >= 20000)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.getReasonPhrase(false);
                        }
                    }
                    else
                    {
                        ViewBag.Errormessage = "Konnektor \"" + context.Konnektor.Bezeichnung + "\": " + capi.getReasonPhrase(true);
                    }
                }
                else
                {
                    // Any other vendor ID, including one not found, leaves the list empty and
                    // shows this message.
                    ViewBag.Errormessage = "Konnektorhersteller wird nicht unterstützt!";
                }
            }

            // Paging always uses the shared list, whether it was just filled or left over from an
            // earlier call.
            int count = 0;

            if (_logEntries != null)
            {
                count = _logEntries.Count();
            }

            // A pageSize given in the request wins. Otherwise the StandardPageSize parameter is
            // used when it parses to a non-zero integer.
            string parameteramountwert = await Parameters.GetParameter(_context, "StandardPageSize", "100", "100");

            int pa = 0;

            int.TryParse(parameteramountwert, out pa);
            if (pageSize == 0 && pa != 0)
            {
                pageSize = pa;
            }

            // Ceiling division. Example: 250 entries with pageSize 100 gives 2; since 200 < 250,
            // the result becomes 3 pages. With 0 entries the page count is 0.
            int amount = count / pageSize;

            if (amount * pageSize < count)
            {
                amount = amount + 1;
            }

            // A page beyond the last one falls back to page 1. This happens, for example, after a
            // reload that returned fewer entries.
            if (pageNumber > amount)
            {
                pageNumber = 1;
            }

            ViewBag.count = count;
            ViewBag.pageSize = pageSize;
            ViewBag.pCount = amount;
            ViewBag.pNumber = pageNumber;

            if (_logEntries != null)
            {
                // Example: page 3 with size 100 skips 200 entries and takes up to 100 more.
                logs = _logEntries.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();
            } 

            return View(logs);
        }

        /// <summary>
        /// Builds the CSV from whatever _logEntries currently holds, not from a new query. The id
        /// only supplies the name used in the file name.
        /// </summary>
        public async Task<IActionResult> ExportLogs(int? konnektorid)
        {
            string bezeichnung = "Konnektor";

            if (konnektorid.HasValue)
            {
                Konnektor k = await _context.Konnektor.FindAsync(konnektorid);
                if (k != null)
                {
                    bezeichnung = k.Bezeichnung;
                }
            }

            // Rows are separated by Environment.NewLine. Inside the quoted parameter field, <br/>
            // becomes a single line feed and &nbsp; becomes a plain space.
            string le = Environment.NewLine;
            string ne = $"{(char)0xA}";
            string br = "<br/>";
            string sp1 = " ";
            string sp = "&nbsp;";

            // The header names the six semicolon-separated columns in the order each row writes
            // them.
            string csvtext = "Severity;Timestamp;Logtype;Errorcode;Topic;Parameter" + le;

            // These fall back to the current time. When entries exist, they are replaced by the
            // first and last entry timestamps.
            string datum1 = DateTime.Now.ToString("ddMMyyyyHHmmss");
            string datum2 = DateTime.Now.ToString("ddMMyyyyHHmmss");

            if (_logEntries != null && _logEntries.Count() > 0)
            {
                datum1 = _logEntries.First().Timestamp.ToString("ddMMyyyyHHmmss");
                datum2 = _logEntries.Last().Timestamp.ToString("ddMMyyyyHHmmss");

                foreach (KonnektorLog log in _logEntries)
                {
                    // The timestamp uses the default ToString of the current culture. Double
                    // quotes in the parameter text become single quotes, so the surrounding quotes
                    // still enclose the whole field.
                    csvtext = csvtext + log.Severity + ";" + log.Timestamp + ";" + log.Logtype + ";" + log.Errorcode + ";" + log.Text + ";" + "\"" + (log.Parameter ?? "").Replace(br, ne).Replace(sp, sp1).Replace("\"", "'") + "\"";

                    // No line break follows the final row.
                    if (log != _logEntries.Last())
                    {
                        csvtext = csvtext + le;
                    } ;
                }

                // Prepends the UTF-16 little-endian byte-order mark to the UTF-16 bytes, so the
                // file declares its own encoding.
                byte[] csvbyte = System.Text.Encoding.Unicode.GetPreamble().Concat(System.Text.Encoding.Unicode.GetBytes(csvtext)).ToArray();

                // Example: connector "K1" gives "K1-Log-<first>-<last>.csv", where both parts use
                // ddMMyyyyHHmmss.
                string filename = bezeichnung + "-Log-" + datum1 + "-" + datum2 + ".csv";

                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // leaveOpen is true so the memory stream stays usable after the archive is
                    // disposed. The archive must be disposed before ToArray, because disposal
                    // writes the zip directory.
                    using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        var fileInArchive = archive.CreateEntry(filename);
                        using (var entryStream = fileInArchive.Open())
                        {
                            await entryStream.WriteAsync(csvbyte, 0, csvbyte.Length);
                        }
                    }
                    var file = memoryStream.ToArray();
                    string filename2 = filename.Replace(".csv", ".zip");

                    return File(file, "application/zip", filename2);
                }
            }

            // With no fetched entries there is nothing to export, so an empty 200 response is
            // returned instead of a file.
            return Ok();
        }
        #endregion
    }
}
