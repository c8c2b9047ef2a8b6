/*
 * Shows and exports the entries of a log file for users granted "Administration.Read". Index finds
 * the *.log files next to the configured log path, reads the chosen file with getLogging, filters
 * by level and type, sorts, pages and hands one page to the view. getLogging joins continuation
 * lines (such as stack traces) to the entry above them, using getTimestampAndLoglevel and
 * getTypeAndMessage to split header lines. Index leaves its filtered and sorted result in the
 * _logs field, and ExportLog calls Index first, then zips that whole list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using System.IO.Compression;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Controllers
{
    /// <summary>
    /// Each action also checks the "Administration.Read" function grant and redirects to the login
    /// page if it is missing.
    /// </summary>
    [Authorize]
    public class LoggingController : Controller
    {
        private readonly IConfiguration _configuration;
        private readonly TMSContext _context;
        /// <summary>
        /// Result list of the current request: getLogging fills it, Index sorts and replaces it,
        /// and ExportLog reads it after calling Index, so the calls must run in that order on the
        /// same controller instance.
        /// </summary>
        private List<Logging> _logs = new List<Logging>();


        public LoggingController(IConfiguration configuration, TMSContext context)
        {
            _configuration = configuration;
            _context = context;
        }
        /// <summary>
        /// Returns (timestamp, level, message) for one line; the timestamp stays null unless the
        /// line starts a new entry, and null input returns all three as null.
        /// </summary>
        private (string?, string?, string) getTimestampAndLoglevel(string strSource, string strStart = "[", string strEnd = "]")
        {
            string? strTimestamp = null;
            string? strLoglevel = null;
            string strMessage = strSource;

            // Beispiel:
            // [2025-04-15 15:52:38 INF] Webprozess vollständig im Backgrounddienst durchgeführt.
            if (strSource != null && strSource.IndexOf(strStart, 0) == 0 && strSource.Contains(strEnd))
            {
                // The first form is a line starting with the bracket. For example, "[A B INF]
                // text" gives inner "A B INF", three tokens, timestamp "A B", level "INF" and
                // message "text". The +2 skips the closing bracket and the space after it.
                int iStartPos = strSource.IndexOf(strStart, 0) + strStart.Length;
                int iEndPos = strSource.IndexOf(strEnd, iStartPos);
                string strInner = strSource.Substring(iStartPos, iEndPos - iStartPos);
                string[] split = strInner.Split(" ");
                // With any other token count the timestamp stays null, but the message is still
                // cut after the bracket, so the caller treats the line as a continuation.
                if (split.Length == 3)
                {
                    strTimestamp = split[0] + " " + split[1];
                    strLoglevel = split[2];
                }

                strMessage = strSource.Substring(iEndPos + 2);
            }
            // Beispiel:
            // 2025-04-15 15:52:38.4116 INF: TMS.Konnektor.Program[0]   Webprozess vollständig im Backgrounddienst durchgeführt.
            else if (strSource != null && strSource.IndexOf(strStart, 0) > 0 && strSource.IndexOf(strStart, 0) < 40 && strSource.Contains(strEnd))
            {
                // The second form has its first bracket within the first 40 characters but not at
                // the start. The bracket content becomes the level, and the first two
                // space-separated words before the bracket become the timestamp.
                int iStartPos = strSource.IndexOf(strStart, 0) + strStart.Length;
                int iEndPos = strSource.IndexOf(strEnd, iStartPos);
                strLoglevel = strSource.Substring(iStartPos, iEndPos - iStartPos);

                string strOuter = strSource.Substring(0, iStartPos - 1);
                string[] split = strOuter.Split(" ");
                // A single word before the bracket leaves the timestamp null, so the line counts
                // as a continuation line.
                if (split.Length > 1)
                {
                    strTimestamp = split[0] + " " + split[1];
                }

                // The message is cut only if more than two characters follow the closing bracket;
                // otherwise it stays the whole line.
                if (strSource.Length > iEndPos + 2) // Doppelpunkt Editor
                {
                    strMessage = strSource.Substring(iEndPos + 2);
                }
            }

            return (strTimestamp, strLoglevel, strMessage);
        }

        /// <summary>
        /// Splits an entry's text at the first "=&gt;" into the logging type and the message. Text
        /// without "=&gt;" gets the type "System" and keeps the whole text as the message.
        /// </summary>
        private (string, string) getTypeAndMessage(string strSource)
        {

            // Beispiel: Type
            // [2025-04-15 15:49:48 INF] TMS.Konnektor.Services.ActionsService => Serialisierung mit der Option UnsafeRelaxedJsonEscaping nicht möglich!
            // Beispiel: Tyoe
            // Webprozess vollständig im Backgrounddienst durchgeführt.
            string? strType = null;
            string? strMessage = null;

            int iPos = strSource.IndexOf("=>");
            if (iPos == -1)
            {
                // Logtype nicht gefunden = standard für das Ausnahmebehandlung
                strType = "System";
                strMessage = strSource;

            }
            else
            {
                // The character just before "=>" is dropped and both parts are trimmed. For
                // example, "A.B => text" gives type "A.B" and message "text".
                strType = strSource.Substring(0, iPos - 1).Trim();
                strMessage = strSource.Substring(iPos + 2).Trim();
            }

            return (strType, strMessage);
        }

        private async Task<List<string>> foundLogs(string directory)
        {
            // Only the directory itself is searched, not subfolders.
            var foundFiles = Directory.EnumerateFiles(directory, "*.log", SearchOption.TopDirectoryOnly);
            // Full paths are sorted in descending string order, so Index shows the first file of
            // this order when no file is chosen.
            return Enumerable.OrderByDescending(foundFiles, l => l).ToList();
        }

        // Liest die Logdatei aus - Ergebnis wird nach loglevel und/oder type gefiltert
        private List<string> getLogging(Stream logfilestream, string Loglevel, string Type)
        {
            _logs.Clear(); // Liste dieser Anfrage leeren
            List<string> types = new List<string>();

            List<string> includedLoglevels = new List<string>();
            int lfdNr = 1;
            // No level selected means warnings, errors and fatals only; an unknown value means all
            // four levels, information included.
            if (Loglevel == null)
            {
                includedLoglevels.AddRange(["WRN", "ERR", "FTL"]);
            }
            else if (Loglevel == "Error")
            {
                includedLoglevels.Add("ERR");
            }
            else if (Loglevel == "Warning")
            {
                includedLoglevels.Add("WRN");
            }
            else if (Loglevel == "Fatal")
            {
                includedLoglevels.Add("FTL");
            }
            else if (Loglevel == "Information")
            {
                includedLoglevels.Add("INF");
            }
            else // default
            {
                includedLoglevels.AddRange(["WRN", "ERR", "FTL", "INF"]);
            }


            // Disposing the reader also closes the passed file stream.
            using (StreamReader reader = new StreamReader(logfilestream))
            {
                string strMessage = "";
                string strTimestamp = "";
                string strLoglevel = "";
                string strType = "";

                // strTimestamp, strLoglevel and strType keep the values of the last header line.
                // Continuation lines therefore inherit that entry's level and type for the filter
                // below.
                while (!reader.EndOfStream)
                {
                    var (timestamp, loglevel, line) = getTimestampAndLoglevel(reader.ReadLine(), "[", "]");
                    if (timestamp == null)
                    {
                        // Mehrzeilige Messages (z. B. Fehler mit Stack-Trace) anhängen
                        strMessage += (strMessage == "" ? "" : Environment.NewLine) + line;
                    }
                    else
                    {
                        strTimestamp = timestamp;
                        strLoglevel = loglevel;
                        var (t, m) = getTypeAndMessage(line);
                        strType = t;
                        strMessage = m;
                        // Types are collected from every header line before filtering, so the type
                        // list offers all types in the file and not only the shown ones.
                        if (!types.Contains(strType))
                        {
                            types.Add(strType);
                        }

                    }

                    if (includedLoglevels.Contains(strLoglevel))
                    {
                        if ((Type != null && Type == strType) || (Type == null))
                        {
                            // LfdNr counts only accepted entries, so the numbers run from 1 upward
                            // in file order.
                            if (timestamp != null)
                            {
                                _logs.Add
                                (
                                    new()
                                    {
                                        LfdNr = lfdNr++,
                                        Timestamp = strTimestamp,
                                        Loglevel = strLoglevel,
                                        Type = strType,
                                        Message = strMessage
                                    }
                                );

                            }
                            else if (_logs.Count > 0) // Fortsetzung Message aus vorheriegem log
                            {
                                // strMessage already holds the header message plus all
                                // continuation lines so far, so overwriting the last entry's
                                // message extends it.
                                _logs[_logs.Count - 1].Message = strMessage;
                            }


                        }
                    }
                }
            }
            // Returns the distinct types for the type selection; the filtered entries themselves
            // are left in _logs.
            return types;
        }

        private async Task<List<string>> getBerechtigungen(string user)
        {
            // Returns the function names granted to the user; only "Administration.Read" is
            // checked here.
            MasterData data = new(_context);
            return await data.getGrantedFunctionList(user);
        }
        /// <summary>
        /// Query values: Log is the file name inside the log directory, and pageSize or pageNumber
        /// of 0 means not given. sortedColumn is a Logging property name and sortedSequence is
        /// "sorted-desc" or anything else for ascending.
        /// </summary>
        public async Task<IActionResult> Index(string Loglevel, string Type, string Log, int pageSize, int pageNumber, string filter, string sortedColumn, string sortedSequence)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Administration.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            // MainLayout vorbereiten
            ViewBag.Administration = true;
            ViewBag.Logging = true;
            ViewBag.Berechtigung = berechtigungen;

            // Aktuelle Seite ermitteln
            if (pageNumber == 0)
            {
                pageNumber = 1; // default
            }

            // Bildschirmzeilenanzahl für die Logdaten
            const string keyStandardPageSize = "StandardPageSize"; // standard
            // The configured standard page size is used only when no pageSize was posted and the
            // stored value parses to a nonzero number.
            var lnStandardPageSize = await Parameters.GetParameter(_context, keyStandardPageSize, "100", "100");
            int.TryParse(lnStandardPageSize, out var pgSize);
            if (pageSize == 0 && pgSize != 0)
            {
                pageSize = pgSize;
            }

            // Auswahlportion für Loglevel und Logdateien
            List<string> loglevels = new()
            {
                "Warning",
                "Error",
                "Fatal",
                "Information"
            };

            // The environment variable overrides the path of the first Serilog sink. Only its
            // directory is used, to list the available log files.
            var envFilePath = Environment.GetEnvironmentVariable("SERILOG_LOG_FILE_PATH");
            var filePath = _configuration["Serilog:WriteTo:0:Args:path"]; // Logfile path - first Log
            if (!string.IsNullOrEmpty(envFilePath))
            {
                filePath = envFilePath;
            }

            List<string> types = new();
            List<string> logs = new();
            string logpath = null;

            try
            {
                string? path = Path.GetDirectoryName(filePath);
                logs = await foundLogs(path);

                if (Log != null)
                {
                    logpath = Path.Combine(path, Log);
                }
                else
                {
                    // With no file chosen, the first file of the descending order from foundLogs
                    // is shown.
                    logpath = logs.First();
                }

                // Liest die Logdatein und kumliert die gefundenen Logs
                if (System.IO.File.Exists(logpath))
                {
                    // FileShare.ReadWrite lets the file be read while the logger still holds it
                    // open for writing.
                    FileStream logfilestream = new(logpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    types = getLogging(logfilestream, Loglevel, Type);
                    logfilestream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure (no log directory, no .log file, unreadable file) replaces the list
                // with one ERR entry carrying the exception message and this controller's class
                // name as type.
                _logs.Clear();
                _logs.Add
                    (
                        new()
                        {
                            LfdNr = 1,
                            Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            Loglevel = "ERR",
                            Type = $"{this.GetType().Name}",
                            Message = ex.Message
                        }
                    );
            }


            // ViewData selectLists befüllen
            ViewData["Loglevel"] = new SelectList(loglevels, Loglevel);
            ViewData["Type"] = new SelectList(types.OrderBy(t => t), Type);
            // Only bare file names go to the view; the chosen name comes back as Log and is
            // combined with the directory again.
            ViewData["Log"] = new SelectList(logs.Select(f => Path.GetFileName(f)), logpath != null ? Path.GetFileName(logpath) : null);

            // Bei Filterung + keine Logdaten gefunden Anwender informieren
            if (_logs.Count == 0)
            {
                // The message names the Log query value, not the file picked by default.
                if (Loglevel == null && Type == null)
                {
                    ViewBag.Message = $"In der Logdatei {Log} wurden keine Einträge gefunden!";
                }
                else
                {
                    ViewBag.Message = $"In der Logdatei {Log} wurden zur eingestellten Auswahl keine Einträge gefunden!";
                }
            }

            // Gesamtanzahl ermitteln
            int iVollzugsanzahl = _logs.Count();
            // This rounds up: 250 entries at pageSize 100 gives 2, and since 200 < 250 it becomes
            // 3 pages.
            int iSeitenanzahl = iVollzugsanzahl / pageSize;
            if ((iSeitenanzahl * pageSize) < iVollzugsanzahl)
            {
                iSeitenanzahl++;
            }

            // A page number past the last page falls back to 1. Page p then skips pageSize*(p-1)
            // entries, so page 3 at size 100 shows entries 201 to 300 of the sorted list.
            if (pageNumber > iSeitenanzahl)
            {
                pageNumber = 1;
            }


            // Sortierung bestimmen
            if (sortedColumn == null)
            {
                // Without a sort in the request, the last sort is restored from the cookie, stored
                // as "column|sequence".
                string? cookie = Cookies.Get(Request, "TMSLoggingSorting");
                if (cookie != null)
                {
                    var spalten = cookie.Split('|');
                    sortedColumn = spalten[0];
                    sortedSequence = spalten[1];
                }
            }

            switch (sortedColumn)
            {
                case nameof(Logging.LfdNr):
                    if (sortedSequence == "sorted-desc")
                    {
                        _logs = _logs.OrderByDescending(b => b.LfdNr).ToList();
                    }
                    else
                    {
                        _logs = _logs.OrderBy(b => b.LfdNr).ToList();
                    }

                    break;
                case nameof(Logging.Timestamp):
                    if (sortedSequence == "sorted-desc")
                    {
                        _logs = _logs.OrderByDescending(b => b.Timestamp).ToList();
                    }
                    else
                    {
                        // Timestamps are strings, so this is text order.
                        _logs = _logs.OrderBy(b => b.Timestamp).ToList();
                    }

                    break;
                case nameof(Logging.Loglevel):
                    if (sortedSequence == "sorted-desc")
                    {
                        _logs = _logs.OrderByDescending(b => b.Loglevel).ToList();
                    }
                    else
                    {
                        _logs = _logs.OrderBy(a => a.Loglevel).ToList();
                    }

                    break;
                case nameof(Logging.Type):
                    if (sortedSequence == "sorted-desc")
                    {
                        _logs = _logs.OrderByDescending(b => b.Type).ToList();
                    }
                    else
                    {
                        _logs = _logs.OrderBy(b => b.Type).ToList();
                    }

                    break;
                default:
                    // Unknown or missing columns fall back to LfdNr descending, which shows the
                    // last entries of the file first. The fallback is also written to the cookie.
                    _logs = _logs = _logs.OrderByDescending(b => b.LfdNr).ToList();
                    sortedColumn = nameof(Logging.LfdNr);
                    sortedSequence = "sorted-desc";
                    break;
            }

            // The chosen sort is saved even when it came from the request, so the next call
            // without sort parameters reuses it.
            Cookies.Set(Response, "TMSLoggingSorting", $"{sortedColumn}|{sortedSequence}");

            // Herausgabe auf die aktuelle Seite begrenzen
            var pageLogs = _logs.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();


            // Diverse Daten der View mitgeben
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;
            ViewBag.pageSize = pageSize;
            ViewBag.pCount = iSeitenanzahl;
            ViewBag.pNumber = pageNumber;
            ViewBag.Filter = filter;
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.BroadView = true;
            ViewBag.Count = iVollzugsanzahl;

            return View(pageLogs);
        }

        /// <summary>
        /// Takes the same parameters as Index so the export matches the page it was started from.
        /// </summary>
        public async Task<IActionResult> ExportLog(string Loglevel, string Type, string Log, int pageSize, int pageNumber, string filter, string sortedColumn, string sortedSequence)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Administration.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            // Liest die Logdatei mit der Auswahl der Seite, von der aus exportiert wird
            await Index(Loglevel, Type, Log, pageSize, pageNumber, filter, sortedColumn, sortedSequence);

            // The archive entry keeps the log file's name, and the download gets the same name
            // with the extension changed to .zip.
            string filename = Log;

            // Create a memory stream for the text file
            using (var memoryStream = new MemoryStream())
            {
                // Create a memory stream for the ZIP file
                using (var zipMemoryStream = new MemoryStream())
                {

                    // Write text to the memory stream
                    using (var writer = new StreamWriter(memoryStream, System.Text.Encoding.UTF8, leaveOpen: true))
                    {
                        // Each entry becomes one line with fields separated by " | "; multi-line
                        // messages keep their line breaks.
                        foreach (Logging logging in _logs)
                            await writer.WriteLineAsync($"{logging.LfdNr} | {logging.Timestamp} | {logging.Loglevel} | {logging.Type} | {logging.Message}");
                        await writer.FlushAsync();
                    }

                    // Reset memory stream position to beginning
                    memoryStream.Position = 0;

                    // Create the ZIP archive in the zip memory stream
                    using (var archive = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                    {
                        // Add the text file to the archive
                        var entry = archive.CreateEntry(filename);
                        using (var entryStream = entry.Open())
                        {
                            await memoryStream.CopyToAsync(entryStream);
                        }
                    }

                    // Get the ZIP file bytes
                    var zipBytes = zipMemoryStream.ToArray();

                    // Return the ZIP file as a download
                    var contentType = "application/octet-stream";
                    filename = Path.ChangeExtension(filename, "zip");
                    // The final true enables range processing for the download.
                    return File(zipBytes, contentType, filename, true);
                }
            }
        }
    }
}
