using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Backup;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services;

namespace BRIRENEX.Konnektor.Controllers
{
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs
        readonly TerminalManagementsystem.Data.TMSContext _context;
#endif

        #region "Zertifikate"
        /// <summary>
        /// Download von einem SM-B und Konnektorzertifikat vom DB "TMS", ausgelöst von der Seite "Konnektor"
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DownloadKonnektorCert(string bezeichnung, string konnektorCert)
        {
            try
            {
                // If either argument is null, no file is built and the request ends with an empty
                // 200 response.
                if (bezeichnung != null && konnektorCert != null)
                {
                    // The local time is taken to the minute, so two downloads in the same minute
                    // get the same file name.
                    string filename = $"Konnektorzertifikat-{bezeichnung}-{DateTime.Now.ToString("yyyy-MM-dd-HHmm")}.cer";
                    // A string that is not valid Base64 throws here, and the catch below turns
                    // that into a 500 response carrying the exception message.
                    byte[] buffer = Convert.FromBase64String(konnektorCert);

                    // Erstelle ein MemoryStream für das ZIP-Archiv
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Erstelle ein ZIP-Archiv
                        using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                        {
                            // Erstelle einen Eintrag in das ZIP-Archiv und schreibe die Daten hinein
                            ZipArchiveEntry entry = archive.CreateEntry(filename);
                            // The entry stream and the archive are disposed before
                            // memoryStream.ToArray is read, because the archive writes its central
                            // directory only on dispose. The leaveOpen argument true keeps
                            // memoryStream readable after that.
                            using (Stream entryStream = entry.Open())
                            {
                                await entryStream.WriteAsync(buffer, 0, buffer.Length);
                            }
                        }

                        // Konvertiere das ZIP-Archiv in ein Byte-Array
                        byte[] zipBytes = memoryStream.ToArray();
                        // The ZIP is named like its single entry but with .zip in place of .cer.
                        string zipname = filename.Replace(".cer", ".zip");
                        string headervalue = $"attachment; filename=\"{zipname}\"";
                        Response.Headers.Add("Content-Disposition", headervalue);

                        // Gib das ZIP-Archiv als Datei-Download zurück
                        return File(zipBytes, "application/zip");
                    }
                }
                return Ok();
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Gibt die Details eines Konnektors aus, ausgelöst von der Seite "Konnektor"
        /// </summary>
        public JsonResult KonnektorCertDetails(string konnektorCert)
        {
            string? error = null;
            string? message = null;
            // Null and empty input both give an error text with details set to null.
            if (!string.IsNullOrEmpty(konnektorCert))
            {
                try
                {
                    // Invalid Base64 and unreadable certificate data both end in the catch below.
                    X509Certificate2 kCert = new X509Certificate2(Convert.FromBase64String(konnektorCert));
                    message = ZertifikatDetails.Html(kCert);
                }
                catch (Exception ex)
                {
                    // The innermost exception's message is reported, not the outer wrapper's.
                    error = ex.GetBaseException().Message;
                }
            }
            else
            {
                error = "Es ist kein Konnektorzertifikat geladen.";
            }
            // The JSON always has both properties, and exactly one of them is non-null.
            return Json(new { errormessage = error, details = message });
        }
        #endregion

        #region "Export"
        /// <summary>
        /// Exportiert die angezeigten Konnektoren als CSV-Datei
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Export()
        {
            // Every connector row is exported, ordered by Bezeichnung. The column selection only
            // decides which optional fields appear.
            try
            {
                // alle Konnektoren aus der Datenbank laden
                var konnektorList = await _context.Konnektor.OrderBy(b => b.Bezeichnung).ToListAsync();

                // prüfen, ob ein Eintrag in der Liste ist
                if (konnektorList.Count > 0)
                {
                    // holt die angezeigten Spalten der Seite KonnektorListe einzeln aus der DB in eine Liste
                    List<string> cv = await _context.PageColumnVisibility.Where(p => p.Benutzer == User.Identity!.Name && p.SeitenName == "KonnektorListe" && p.Sichtbar).Select(p => p.Spaltenbezeichnung).ToListAsync();
                    // Despite its name, this list holds the display names of the columns the
                    // current user marked visible on the page KonnektorListe. Each optional column
                    // is exported only when its display name appears here.
                    var hidden = cv;

                    // erstellt einen StringBuilder für die CSV-Datei
                    StringBuilder csvFileMem = new StringBuilder();

                    // Kopfzeile der CSV-Datei schreiben
                    string csvHeader = AttributeGetter.DisplayName<Models.Konnektor>("Bezeichnung") + ";";
                    csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("IPAddress") + ";";
                    csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("TLSMandatory") + ";";
                    csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("ClientAutMandatory") + ";";
                    csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("HttpSDS") + ";";
                    // Each optional header test must match the row test below in order and
                    // condition, or values shift under the wrong headings.
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("LANStatus")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("LANStatus") + ";";
                    }
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("LANTimestamp")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("LANTimestamp") + ";";
                    }
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("TIStatus")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("TIStatus") + ";";
                    }
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("TITimestamp")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("TITimestamp") + ";";
                    }
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("SISStatus")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("SISStatus") + ";";
                    }
                    if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("SISTimestamp")))
                    {
                        csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("SISTimestamp") + ";";
                    }
                    // Beschreibung is always the last column and has no trailing ';'. Every column
                    // before it ends with one.
                    csvHeader += AttributeGetter.DisplayName<Models.Konnektor>("Beschreibung");
                    csvFileMem.AppendLine(csvHeader);

                    // Inhalte der CSV-Datei schreiben
                    foreach (var k in konnektorList)
                    {
                        // Values are joined with ';' as they are, without quoting.
                        string content = k.Bezeichnung + ";";
                        content += k.IPAddress + ";";
                        // Boolean fields are written as "Ja" or "Nein".
                        content += (k.TLSMandatory ? "Ja" : "Nein") + ";";
                        content += (k.ClientAutMandatory ? "Ja" : "Nein") + ";";
                        content += k.HttpSDS + ";";
                        // This is the same visibility test as in the header, in the same order, so
                        // the row has exactly as many fields as the header.
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("LANStatus")))
                        {
                            content += (k.LANStatus ? "Ja" : "Nein") + ";";
                        }
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("LANTimestamp")))
                        {
                            // Timestamps use day.month.year hours:minutes with leading zeros,
                            // independent of culture separators.
                            content += k.LANTimestamp.ToString("dd.MM.yyyy HH:mm") + ";";
                        }
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("TIStatus")))
                        {
                            content += (k.TIStatus ? "Ja" : "Nein") + ";";
                        }
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("TITimestamp")))
                        {
                            content += k.TITimestamp.ToString("dd.MM.yyyy HH:mm") + ";";
                        }
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("SISStatus")))
                        {
                            content += (k.SISStatus ? "Ja" : "Nein") + ";";
                        }
                        if (hidden.Contains(AttributeGetter.DisplayName<Models.Konnektor>("SISTimestamp")))
                        {
                            content += k.SISTimestamp.ToString("dd.MM.yyyy HH:mm") + ";";
                        }
                        content += k.Beschreibung;
                        csvFileMem.AppendLine(content);
                    }
                    // Erstelle Dateinamen
                    string filename = "Konnektoren-Liste-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".csv";

                    // Konvertiere den StringBuilder in ein Byte-Array
                    byte[] buffer = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(csvFileMem.ToString())).ToArray();

                    // Erstelle ein MemoryStream für das ZIP-Archiv
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Erstelle ein ZIP-Archiv
                        using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                        {
                            // Erstelle einen Eintrag in das ZIP-Archiv und schreibe die Daten hinein
                            ZipArchiveEntry entry = archive.CreateEntry(filename);
                            using (Stream entryStream = entry.Open())
                            {
                                // The buffer is UTF-16 little-endian text, led by the
                                // byte order mark from Encoding.Unicode.GetPreamble.
                                await entryStream.WriteAsync(buffer, 0, buffer.Length);
                            }
                        }

                        // Konvertiere das ZIP-Archiv in ein Byte-Array
                        byte[] zipBytes = memoryStream.ToArray();
                        string zipname = filename.Replace(".csv", ".zip");
                        string headervalue = $"attachment; filename=\"{zipname}\"";
                        Response.Headers.Add("Content-Disposition", headervalue);

                        // Gib das ZIP-Archiv als Datei-Download zurück
                        return File(zipBytes, "application/zip");
                    }
                }
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
            // This is reached only when the table has no connectors. No file is produced and the
            // response is 204.
            return NoContent();
        }
        #endregion

        private class jres
        {
            public string message { get; set; }
            public string errormessage { get; set; }
            public string discrepancy { get; set; }
            public string konkontexte { get; set; }
        }

    }
}
