/*
 * Builds a downloadable ZIP backup for a connector chosen by its Bezeichnung. GetConfig loads the
 * connector, its product info and its client connections, then picks a vendor-specific pair of
 * calls by ProductVendorID: one returns the native configuration file with an optional password,
 * the other a JSON export. For RISE devices, GetConfigRiseKonnektor logs in and downloads the
 * archive, while ExportDataRiseKonnektor logs in separately, reads the info model and flattens
 * mandants, workplaces, card terminals and SMCB cards into one KonnektorExport. Both helpers
 * signal failure with an empty byte array plus a message, and GetConfig turns a final message into
 * a sanitized header on a 404.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
    /**
     * RISE-Konfiguration als JSON-Datei
     ***/
        public static async Task<(byte[], string)> ExportDataRiseKonnektor(Konnektor con, List<KonnektorClientConnection> clientauths)
        {
            // The empty array is the failure marker; GetConfig tests Length == 0, so no failure
            // path returns null data.
            byte[] nbytes = new byte[0];
            var riseConfig = new RiseConnector.APIModel.CAPIJsonRiseInfomodell();
            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress, null);
            try
            {
                // A fixed value is passed here, whereas GetConfigRiseKonnektor uses apiTimeout().
                capi.CreateClient(10000);
                // The info model can only be requested after a successful login on this client;
                // either failure returns the library's reason phrase instead of throwing.
                bool success = await capi.Login(con.Benutzer, con.Passwort);
                if (success)
                {
                    success = await capi.AskForInfoModel();
                    if (success)
                    {
                        // getInfoModel returns what the preceding AskForInfoModel fetched, so the
                        // order of these calls matters.
                        riseConfig = capi.getInfoModel();
                    }
                    else
                    {
                        return (nbytes, capi.getReasonPhrase(true));
                    }
                }
                else
                {
                    return (nbytes, capi.getReasonPhrase(true));
                }
                var contextList = new List<KonnektorKontextExport>();
                var terminalList = new List<KonnektorKartenterminalExport>();
                var kartenList = new List<KonnektorKartenExport>();
                foreach (var m in riseConfig.mandants)
                {
                    // Terminal IDs assigned to the mandant; a terminal is exported only if it
                    // appears here and also at a workplace.
                    var cts = m.cardTerminalIds;
                    foreach (var clientSystemWorkplace in m.clientSystemWorkplaces)
                    {
                        // First throws if no workplace entry has this workplaceId; the catch below
                        // turns that into the returned error message.
                        var localcts = riseConfig.workplaces.Where( a => {
                            return a.workplaceId == clientSystemWorkplace.workplaceId;
                        }).Select( a => {
                            return a.localCardTerminalIds;
                        }).First();
                        var remotects = riseConfig.workplaces.Where( a => {
                                return a.workplaceId == clientSystemWorkplace.workplaceId;
                        }).Select( a => {
                            return a.remoteCardTerminalIds;
                        }).First();
                        // Unlike the two lookups above, this yields an empty list when the
                        // workplace has no remote-PIN terminals.
                        var pinremotects = m.remotePinCardTerminals.Where( c => {
                            return c.workplaceId == clientSystemWorkplace.workplaceId;
                        }).Select( c => {
                            return c.cardTerminalId;
                        }).ToList();

                        // Example: mandant terminals [A, B], local [A], remote [C] gives only A,
                        // because B is at no workplace and C is not assigned to the mandant.
                        foreach (var ctid in cts)
                        {
                            if (localcts.Contains(ctid) || remotects.Contains(ctid))
                            {
                                // Deduplicates by CtId across all workplaces and mandants, so a
                                // shared terminal is listed once.
                                if( !terminalList.Select(c => c.CtId).Contains(ctid)) 
                                {
                                    // An ID without a matching cardTerminals entry is skipped
                                    // silently.
                                    var cti = riseConfig.cardTerminals.Where( c => {
                                            return c.ctId == ctid;
                                    }).FirstOrDefault();
                                    if (cti != null)
                                    {
                                        // MACAdresse gets the ctId, the same value as CtId.
                                        terminalList.Add( new KonnektorKartenterminalExport {
                                            KartenterminalName = cti.hostName,
                                            MACAdresse = cti.ctId,
                                            CtId = cti.ctId
                                        });
                                    }
                                 }
                            }
                        }
                        // One context is added per mandant and workplace pair, even when no
                        // terminal passed the filter above.
                        contextList.Add(new KonnektorKontextExport
                        {
                            MandantId = m.mandantId,
                            ClientSystemId = clientSystemWorkplace.clientSystemId,
                            ArbeitsplatzId = clientSystemWorkplace.workplaceId,
                            LokalKartenterminals = localcts,
                            RemoteKartenterminals = remotects,
                            RemotePinKartenterminals = pinremotects
                        });                        
                    }

                    // This loop runs once per mandant, also for a mandant without workplaces, so
                    // an SMCB managed by several mandants is seen repeatedly. Example: a card
                    // managed by M1 and M2 ends up as one entry with MandantIds [M1, M2].
                    foreach (var smcb in m.managedSmbIccns)
                    {
                        var card = kartenList.Where(k => k.Icssn == smcb).FirstOrDefault();
                        if (card == null)    
                        {
                            kartenList.Add(new KonnektorKartenExport {
                                Icssn = smcb,
                                Kartentyp = "SMCB",
                                MandantIds = new List<string>{m.mandantId}
                            });
                        }
                        else
                        {
                            // Guards against adding the same mandant twice if its list repeats an
                            // ICCSN.
                            if (!card.MandantIds.Contains(m.mandantId))
                            {
                                card.MandantIds.Add(m.mandantId);
                            }
                        }
                    }
                }
                // ClientAuthentifikation
                var clientAuth = new List<KonnektorClientAuthentifikationExport>();
                // Authentication entries come from the database rows, not from the device, one per
                // client connection.
                foreach (var c in clientauths)
                {
                    clientAuth.Add(new KonnektorClientAuthentifikationExport {
                        ClientSystemId = c.ClientSystemId,
                        ClientZertifikat = c.ClientCert,
                        ClientBenutzer = c.ClientUser,
                        ClientPasswort = c.ClientPasswort
                    });
                }
                var export = new KonnektorExport {
                    Kontexte = contextList,
                    Kartenterminals = terminalList,
                    Karten = kartenList,
                    Authentifikationen = clientAuth
                };
                // WhenWritingNull leaves null properties out of the JSON; indentation keeps the
                // file readable.
                string output = JsonSerializer.Serialize<KonnektorExport>(export, 
                    new JsonSerializerOptions {DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, WriteIndented = true });
                byte[] data = Encoding.UTF8.GetBytes(output);
                // A null error element means success.
                return (data, null);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the First calls above, becomes a message
                // prefixed with the connector's IP address.
                return (nbytes, "Konnektor \"" + con.IPAddress + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// Returns (archive bytes, archive password, error); the password is null on failure.
        /// </summary>
        public async Task<(byte[], string, string)> GetConfigRiseKonnektor(Konnektor con, List<KonnektorClientConnection> clientauths)
        {
            byte[] nbytes = new byte[0];
            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress, null);
            // The timeout comes from apiTimeout(), so this helper needs a controller instance.
            capi.CreateClient(await apiTimeout());
            bool success = await capi.Login(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.DownloadArchiveFile();
                if (success)
                {
                    var archive = capi.getArchiveFile();
                    // The base64 text is stored as UTF-8 bytes without decoding, so the ZIP entry
                    // holds the encoded text.
                    byte[] data = Encoding.UTF8.GetBytes(archive.base64EncodedArchive);
                    return (data, archive.password, null);
                }
                else
                {
                    return (nbytes, null, capi.getReasonPhrase(true));
                }
            }
            else
            {
                return (nbytes, null, capi.getReasonPhrase(true));
            }
        }


        public async Task<IActionResult> GetConfig(String kon)
        {
            string errormessage = null;
            // A null name skips everything and yields a 404 without an error header.
            if (kon != null)
            {
                var konnektor = await _context.Konnektor
                    .Where(k => k.Bezeichnung == kon)
                    .FirstOrDefaultAsync();
                string fextension = "";
                if( konnektor != null) 
                {
                    var pinfo = await _context.KonnektorProduktInfo
                        .Where(k => k.KonnektorId == konnektor.KonnektorId)
                        .FirstOrDefaultAsync();
                    if (pinfo != null)
                    {
                        var clientauths = await _context.KonnektorClientConnection
                            .Where(a => a.KonnektorId == konnektor.KonnektorId)
                            .ToListAsync();    
                        byte[] configBytes = new byte[0];
                        byte[] exportBytes = new byte[0];
                        string? passw = null;
                        string konfigFehler = null;
                        // Secunet and eHex share one code path; a vendor matching no branch leaves
                        // both arrays empty and errormessage null.
                        if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || pinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                        {
                            (configBytes, passw, errormessage) = await GetConfigSecunetKonnektor(konnektor);
                            // The config error is saved here because the export call overwrites
                            // errormessage, which then holds only the export error.
                            konfigFehler = errormessage;
                            // Export-Datei
                            (exportBytes, errormessage) = await ExportDataSecunetKonnektor(konnektor, clientauths);
                            fextension = ".bin";
                        }
                        else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                        {
                            (configBytes, passw, errormessage) = await GetConfigRiseKonnektor(konnektor, clientauths);
                            konfigFehler = errormessage;
                            // Export-Datei
                            (exportBytes, errormessage) = await ExportDataRiseKonnektor(konnektor, clientauths);
                            fextension = ".gka";
                        }
                        else if (pinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                        {
                            (configBytes, passw, errormessage) = await GetConfigKoCoKonnektor(konnektor);
                            konfigFehler = errormessage;
                            // Export-Datei
                            (exportBytes, errormessage) = await ExportDataKoCoKonnektor(konnektor, clientauths);
                            fextension = ".p7e";
                        }
                        // This case is only logged; the download still goes ahead with the JSON
                        // part alone.
                        if (configBytes.Length == 0 && exportBytes.Length != 0)
                        {
                            Log.Warning($"KonnektorServicesController => Konnektor \"{kon}\": Konnektorsicherung ({fextension}) wurde nicht erstellt ({konfigFehler}), die ZIP-Datei enthält nur die JSON-Sicherung.");
                        }
                        // One non-empty part is enough for a ZIP; if both are empty, control falls
                        // through to the 404 with the export error.
                        if (configBytes.Length != 0 || exportBytes.Length != 0)
                        {
                            // Names combine connector name, vendor ID and local time to the
                            // minute; the ZIP is named after the config file even when it holds
                            // only the export.
                            var configfilename = $"{kon}-{pinfo.ProductVendorID}-Konfiguration-{DateTime.Now.ToString("yyyy-MM-dd-HHmm")}";
                            var exportfilename = $"{kon}-{pinfo.ProductVendorID}-Export-{DateTime.Now.ToString("yyyy-MM-dd-HHmm")}";
                            using var memoryStream = new MemoryStream();
                            // leaveOpen is true so memoryStream stays usable once the archive is
                            // disposed, and the archive must be disposed before ToArray so the ZIP
                            // directory is written.
                            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                            {
                                if ( configBytes.Length != 0 ) 
                                {
                                    var entry = archive.CreateEntry($"{configfilename + fextension}");
                                    using (var entryStream = entry.Open())
                                    {
                                        await entryStream.WriteAsync(configBytes, 0, configBytes.Length);
                                    }
                                    // The password file is written only next to an existing config
                                    // file, never on its own.
                                    if (passw != null)
                                    {
                                        var pw = System.Text.Encoding.UTF8.GetBytes(passw);
                                        var entryPW = archive.CreateEntry($"{configfilename + ".password"}");
                                        using (var entryStream = entryPW.Open())
                                        {
                                            await entryStream.WriteAsync(pw, 0, pw.Length);
                                        }
                                    }
                                }
                                if(exportBytes.Length != 0)
                                {
                                    var entryJson = archive.CreateEntry($"{exportfilename + ".json"}");
                                    using (var entryStream = entryJson.Open())
                                    {
                                        await entryStream.WriteAsync(exportBytes, 0, exportBytes.Length);
                                    }
                                }
                            }
                            byte[] zipBytes = memoryStream.ToArray();
                            string filename = $"{configfilename}.zip";
                            var contentDispositionHeader = "attachment; filename=\"" + filename + "\"";
                            // The header is set by hand with the quoted file name instead of
                            // passing a name to File.
                            this.Response.Headers.Add("Content-Disposition", contentDispositionHeader);
                            return this.File(zipBytes, "application/zip");
                        }
                    }
                }
            }
            // Only the error from the last step taken reaches the client, placed in the
            // Content-Disposition header of the 404.
            if (errormessage != null)
            {   // Zeilenumbrüche entfernen (schön wäre BASE64, dann passt aber die weitere Maskierung nicht...)
                // HtmlEncode erzeugt über die angegebenen Zeichen hinaus auch non-ASCII-Zeichen (Euro u.ä.), diese sind im HTTP-Header nicht erlaubt
                Response.Headers.Add("Content-Disposition", headerSicher(errormessage));
            }
            return NotFound();
        }

        /// <summary>
        /// Makes an arbitrary error message fit an HTTP header value: HTML-encoded, printable ASCII
        /// only, at most 500 characters.
        /// </summary>
        private static string headerSicher(String text)
        {
            // After HTML encoding, each run of characters outside printable ASCII, including line
            // breaks, becomes one space. Example: "Fehler <x>\r\nZeile" becomes "Fehler &lt;x&gt;
            // Zeile".
            String gefiltert = Regex.Replace(HttpUtility.HtmlEncode(text), "[^\\x20-\\x7E]+"," ");
            // Longer results are cut to their first 500 characters.
            if (gefiltert.Length > 500)
            {
                return gefiltert.Substring(0, 500);
            }
            return gefiltert;
        }

    }
}
