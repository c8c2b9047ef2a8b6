/*
 * Builds, deletes and exports per-terminal execution reports for the configuration scripts owned
 * by the signed-in user. Index resolves one script from the query, a cookie or the first script by
 * name, then loads its KonfigurationReport rows with their terminals and deserializes each stored
 * ScriptResponse into a list of BrickReport. It also collects the distinct brick columns in
 * brickOrder order for the view. DeleteReport removes every report of one script unless that
 * script is running, and Export writes the same report projection as an indented JSON download.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Threading.Tasks;
using TerminalManagementsystem.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Text;
using TerminalManagementsystem.Data;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public class KonfigurationReportController : Controller
    {
        private readonly TMSContext _context;
        private readonly JsonSerializerOptions _jsonOptions;

        public KonfigurationReportController(TMSContext context)
        {
            _context = context;
            _jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.All)
            };
            
        }

        /// <summary>
        /// Delegates to MasterData, which is built per call on the request's context; Index checks
        /// the returned function names against "Konfiguration.Read".
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string? user)
        {
            MasterData md = new(_context);
            return await md.getGrantedFunctionList(user);
        }

        /// <summary>
        /// Filter narrows the terminals by a case-sensitive substring of SICCTName or IpAdresse,
        /// and Skriptname selects which of the user's scripts is shown. When the user has no
        /// scripts, the view gets an empty model with no script list.
        /// </summary>
        public async Task<IActionResult> Index(string? Filter, string? Skriptname) 
        {
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konfiguration.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }
            var mids = User.FindFirst("mids").Value;
            List<int> midsToList = JsonSerializer.Deserialize<List<int>>(mids);

            KonfigurationReportsView konfigurationReports = new() { Reports = new List<KonfigurationReportView>(), BrickIds = new List<(string, string, int)>() };

            var konfigurationen = await _context.Konfiguration.Include(k => k.Gruppe).Where(kon => kon.Benutzer == User.Identity.Name).OrderBy(k => k.Scriptname).ToListAsync();
            if (konfigurationen.Count > 0)
            {
                Konfiguration? konfiguration = null;
                // Selection order: the explicit Skriptname argument, then the cookie value, and
                // finally the alphabetically first script when no name matches.
                if (Skriptname == null)
                {
                    Skriptname = Cookies.Get(Request, "TMSKonfigurationSkriptname");
                }
                
                if (Skriptname != null)
                {
                    konfiguration = konfigurationen.Where(k => k.Scriptname == Skriptname).FirstOrDefault();
                }
                
                if (konfiguration == null)
                { 
                    konfiguration = konfigurationen.First();
                } 
                // Writes back the name as resolved from the argument or cookie, so a later request
                // without Skriptname shows the same script.
                Cookies.Set(Response, "TMSKonfigurationSkriptname", Skriptname);
                var reports = await _context.KonfigurationReport.Include(r => r.Kartenterminal).Where(r => r.KonfigurationId == konfiguration.KonfigurationId).ToListAsync();
                

                if (konfiguration.Gruppe != null)
                {
                    konfigurationReports.Gruppenname = konfiguration.Gruppe.Gruppenname;
                }
                konfigurationReports.Scriptname = konfiguration.Scriptname;
                konfigurationReports.NextExecution = konfiguration.NextExecution;

                List<(string bdescription, string bid, int border)> bricks = new();
                // Rows are sorted with IPComparer over the address strings, while Export below
                // uses plain string ordering.
                foreach (var report in reports.OrderBy(r => r.Kartenterminal.IpAdresse, new IPComparer()))
                {
                    if (Filter==null || report.Kartenterminal.SICCTName.Contains(Filter) || report.Kartenterminal.IpAdresse.Contains(Filter))
                    { 
                        // ScriptResponse holds a JSON array of BrickReport, one entry per executed
                        // brick.
                        var scriptResponse = JsonSerializer.Deserialize<List<BrickReport>>(report.ScriptResponse);

                        konfigurationReports.Reports.Add(new KonfigurationReportView
                        {
                            Kartenterminal = new KonfigurationKartenterminalView()
                            {
                                SICCTName = report.Kartenterminal.SICCTName,
                                IpAdresse = report.Kartenterminal.IpAdresse,
                                MacAdresse = report.Kartenterminal.MacAdresse
                            },
                            Bricks = scriptResponse,
                            StartExecution = report.StartExecution,
                            EndExecution = report.EndExecution,
                            ExecutionDuration = (int)Math.Round((report.EndExecution - report.StartExecution).TotalMilliseconds)
                        });

                        var brs = scriptResponse.Select(b => (b.brickDescription, b.brickId, b.brickOrder)).ToList();
                        bricks.AddRange(brs);
                    }
                }
                // Distinct compares all three tuple fields, so terminals that report the same
                // brick collapse into one column, but the same id with a different description or
                // order stays as a separate entry. The column order is taken from border.
                konfigurationReports.BrickIds = bricks.Distinct().OrderBy(b=>b.border).ToList();
                // The dropdown lists every script of the user, and the resolved name is
                // preselected.
                ViewData["Skriptname"] = new SelectList(konfigurationen.Select(k => k.Scriptname).ToList(), Skriptname);
            }
            // Flags and data read by the view and layout.
            ViewBag.Konfiguration = true;
            ViewBag.Reports = true;
            ViewBag.BroadView = true;
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.Filter = Filter;
            return  View(konfigurationReports);

        }

    [HttpPost]
    public async Task<IActionResult> DeleteReport(string scriptname)
    {
        string? errormessage = null;
        try
        {
            var konfig = await _context.Konfiguration.Include(g=>g.Gruppe).Where(k => k.Benutzer == User.Identity.Name).Where(k => k.Scriptname == scriptname).FirstOrDefaultAsync();
            if (konfig!=null)
            {
                // Blocks deletion while the script is executing, so its reports are not removed
                // while it runs.
                if (konfig.InExecution)
                {
                    errormessage = "Skript \"" + konfig.Scriptname + "\" ist in Ausführung. Die Löschung erst nach Ausführungsende möglich.";
                    return new JsonResult(new { errormessage });
                }

                var reports = await _context.KonfigurationReport.Where(r => r.KonfigurationId == konfig.KonfigurationId).ToListAsync();
                _context.KonfigurationReport.RemoveRange(reports);
                await _context.SaveChangesAsync();
                
            }
            else
            {
                errormessage = "Es ist keine entsprechende Konfiguration abgespeichert.";
            }
        } catch (Exception ex)
        {
            errormessage = ex.Message;
        }
        return new JsonResult(new { errormessage });
    }

        /// <summary>
        /// Uses the same filter and projection as Index, but skips the brick column list. On any
        /// exception or an unknown script it returns 204 No Content instead of a file.
        /// </summary>
        public async Task<IActionResult> Export(string? Filter, string scriptname)
        {

            try
            {
                var mids = User.FindFirst("mids").Value;
                List<int> midsToList = JsonSerializer.Deserialize<List<int>>(mids);

                var konfiguration = await _context.Konfiguration.Include(k => k.Gruppe).Where(kon => kon.Benutzer == User.Identity.Name).Where(k => k.Scriptname == scriptname).FirstOrDefaultAsync();
                if (konfiguration != null)
                {
                    var reports = await _context.KonfigurationReport.Include(r => r.Kartenterminal).Where(r => r.KonfigurationId == konfiguration.KonfigurationId).ToListAsync();

                    List<KonfigurationReportView> konfigurationReports = new();

                    List<(string bid, string bdescription, int border)> bricks = new();
                    foreach (var report in reports.OrderBy(r => r.Kartenterminal.IpAdresse))
                    {
                        if (Filter == null || report.Kartenterminal.SICCTName.Contains(Filter) || report.Kartenterminal.IpAdresse.Contains(Filter))
                        {
                            var scriptResponse = JsonSerializer.Deserialize<List<BrickReport>>(report.ScriptResponse);

                            konfigurationReports.Add(new KonfigurationReportView
                            {
                                Kartenterminal = new KonfigurationKartenterminalView()
                                {
                                    SICCTName = report.Kartenterminal.SICCTName,
                                    IpAdresse = report.Kartenterminal.IpAdresse,
                                    MacAdresse = report.Kartenterminal.MacAdresse
                                },
                                Bricks = scriptResponse,
                                StartExecution = report.StartExecution,
                                EndExecution = report.EndExecution,
                                ExecutionDuration = (int)Math.Round((report.EndExecution - report.StartExecution).TotalMilliseconds)
                            });
                        }
                    }
                    var jsonString = JsonSerializer.Serialize(konfigurationReports, _jsonOptions);
                    // The file name carries the script's last execution time, or the current local
                    // time if it has never run, formatted as yyyy-MM-dd-HHmm, for example
                    // KonfigurationsReport-abc-2024-01-31-0930.json when that is the stored time.
                    var datei = $"KonfigurationsReport-{konfiguration.Scriptname}-{(konfiguration.LastExecution.HasValue ? konfiguration.LastExecution.Value.ToString("yyyy-MM-dd-HHmm") : DateTime.Now.ToString("yyyy-MM-dd-HHmm"))}.json";
                    // Encoding.Unicode produces UTF-16 little-endian bytes without a byte order
                    // mark.
                    var t = Encoding.Unicode.GetBytes(jsonString);
                    var mimetype = "application/json";
                    // The final true enables HTTP range requests for the download.
                    return File(t, mimetype, datei, true);

                }

            }
            catch (Exception)
            {

            }
            return NoContent();
        }
    }
}
