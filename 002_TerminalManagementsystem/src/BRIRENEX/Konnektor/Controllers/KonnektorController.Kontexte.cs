using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using EventService;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography.X509Certificates;
using TerminalManagementsystem.Data;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Konnektor.Controllers;

public partial class KonnektorController : Controller
{
#if false // duplicate member; the built copy is in KonnektorController.cs
    private readonly TMSContext _context;
#endif

    /// <summary>
    /// Returns the connector's contexts as HTML, with the row count. On an error both are null and
    /// errormessage is set.
    /// </summary>
    public async Task<JsonResult> GetKontexte(string bezeichnung)
    {
        string? kontexte = null;
        string? errormessage = null;
        int? count = null;

        if (bezeichnung != null)
        {
            try
            {
                List<KonnektorKontext> kont = await _context.KonnektorKontext
                    .Include(k => k.Konnektor)
                    .Where(k => k.Konnektor.Bezeichnung == bezeichnung)
                    .OrderBy(k => k.MandantId)
                    .ThenBy(k => k.ClientSystemId)
                    .ThenBy(k => k.WorkplaceId)
                    .ToListAsync();

                // The hidden input carries the connector's name with the rendered table,
                // HTML-encoded like every value written into the markup.
                kontexte = "<input type=\"hidden\" class=\"bezeichnung\" value=\"" + WebUtility.HtmlEncode(bezeichnung) + "\"/>";
                kontexte += WriteKontexte(kont);

                count = kont.Count();
            }
            catch (Exception ex)
            {
                // The innermost exception's message is used, for example the database error under
                // an EF Core wrapper.
                errormessage = ex.GetBaseException().Message;
            }
        }
        else
        {
            errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
        }

        return Json(new { errormessage, kontexte, count });
    }

    /// <summary>
    /// Checks a single context by requesting the card terminals for it from the connector's
    /// EventService. The outcome is returned as either message or errormessage.
    /// </summary>
    public async Task<JsonResult> ProofKontext(string bezeichnung, string MandantId, string ClientsystemId, string WorkplaceId)
    {
        string? message = null;
        string? errormessage = null;

        // Only the three context fields are checked here. A null or unknown bezeichnung shows up
        // as "EventService not found".
        if (MandantId != null && ClientsystemId != null && WorkplaceId != null)
        {
            // Of the connector's EventService versions, the one with the highest Version is used.
            KonnektorServiceVersion? Service = await _context.KonnektorServiceVersion
                .Include(s => s.KonnektorServiceInfo)
                .Include(s => s.KonnektorServiceInfo.Konnektor)
                .Where(s => s.KonnektorServiceInfo.Konnektor.Bezeichnung == bezeichnung)
                .Where(s => s.KonnektorServiceInfo.ServiceName == "EventService")
                .OrderByDescending(v => v.Version)
                .FirstOrDefaultAsync();

            string? ConnectorServiceEndpoint = null;

            // The plain Endpoint takes precedence. EndpointTLS is used only when Endpoint is null.
            if (Service != null)
            {
                if (Service.Endpoint != null)
                {
                    ConnectorServiceEndpoint = Service.Endpoint;
                }
                else
                {
                    ConnectorServiceEndpoint = Service.EndpointTLS;
                }
            }

            if (ConnectorServiceEndpoint != null)
            {
                var cardTerminals = new CardTerminals(_context);

                var cardTerminalInformation = new GetCardTerminals
                {
                    Context = new ContextType
                    {
                        MandantId = MandantId,
                        ClientSystemId = ClientsystemId,
                        WorkplaceId = WorkplaceId
                    }
                };

                // 3000 stays in effect unless the stored parameter parses as an integer.
                int konnektorSoapTimeout = 3000;
                string para = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "KonnektorSoapTimeout", konnektorSoapTimeout.ToString(), konnektorSoapTimeout.ToString());
                if (int.TryParse(para, out int p)) konnektorSoapTimeout = p;

                try
                {
                    bool result = false;
                    Error? error = null;
                    // The context is matched by ClientSystemId within this connector only.
                    // MandantId and WorkplaceId are ignored, and the first match decides which
                    // client connection supplies credentials.
                    KonnektorKontext? kontext = await _context.KonnektorKontext.Where(k => k.KonnektorId == Service.KonnektorServiceInfo.KonnektorId).Where(k => k.ClientSystemId == ClientsystemId).FirstOrDefaultAsync();
                    KonnektorClientConnection? clientconnection = null;

                    if (kontext != null)
                    {
                        clientconnection = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == kontext.KonnektorId).Where(k => k.ClientSystemId == kontext.ClientSystemId).FirstOrDefaultAsync();
                    }

                    X509Certificate2? kc = null;

                    // The connector certificate is stored Base64-encoded. Invalid Base64 throws
                    // and is reported as errormessage.
                    if (Service.KonnektorServiceInfo.Konnektor.KonnektorCert != null)
                    {
                        kc = new X509Certificate2(Convert.FromBase64String(Service.KonnektorServiceInfo.Konnektor.KonnektorCert));
                    }

                    // With a stored client connection, its certificate and user/password go to the
                    // call. Without one, the connector is called with no client credentials.
                    if (clientconnection != null)
                    {
                        X509Certificate2? cc = null;

                        if (clientconnection.ClientCert != null)
                        {
                            cc = new X509Certificate2(Convert.FromBase64String(clientconnection.ClientCert));
                        }

                        GetCardTerminalsResponse resp = await cardTerminals.GetCardTerms(ConnectorServiceEndpoint, cardTerminalInformation, kc, cc, clientconnection.ClientUser, clientconnection.ClientPasswort, konnektorSoapTimeout);
                        result = resp.Status.Result == Result.OK;
                        error = resp.Status.Error;
                    }
                    else
                    {
                        GetCardTerminalsResponse resp = await cardTerminals.GetCardTerms(ConnectorServiceEndpoint, cardTerminalInformation, kc, null, null, null, konnektorSoapTimeout);
                        result = resp.Status.Result == Result.OK;
                        error = resp.Status.Error;
                    }

                    if (result)
                    {
                        message = "Der Kontext MandantId=\"" + MandantId + "\", ClientsystemId=\"" + ClientsystemId + "\" und ArbeitsplatzId=\"" + WorkplaceId + "\" wurde erfolgreich geprüft.";
                    }
                    else
                    {
                        // The trace texts are joined with " | ". For traces "A" and "B" the
                        // message is "A | B". With a single trace no separator is added.
                        foreach (var trace in error.Trace)
                        {
                            message += trace.ErrorText;
                            if (trace != error.Trace.Last()) message += " | ";
                        }
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            else
            {
                errormessage = "EventService für den Konnektor \"" + bezeichnung + "\" wurde nicht gefunden.";
            }
        }
        else
        {
            errormessage = "Mindestens ein Feld hat einen Nullwert. Bitte alle Felder des Kontextes mit Inhalten belegen.";
        }

        return Json(new { errormessage, message });
    }

    /// <summary>
    /// Validates the whole posted list before touching the database. Any validation error leaves
    /// the stored contexts unchanged.
    /// </summary>
    public async Task<JsonResult> SetKontexte(string bezeichnung, string kontexteString)
    {
        string? message = null;
        string? errormessage = null;

        if (bezeichnung != null)
        {
            try
            {
                // The JSON must be an array of KonnektorKontextView. A deserialization error is
                // reported through the outer catch.
                List<KonnektorKontextView>? kontexte = JsonSerializer.Deserialize<List<KonnektorKontextView>>(kontexteString);

                BRIRENEX.Konnektor.Models.Konnektor? konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();

                if (konnektor != null)
                {
                    foreach (var kontext in kontexte)
                    {
                        // Empty strings count as missing, the same as null. The first incomplete
                        // entry ends validation, and nothing is written.
                        if (kontext.MandantId != null && kontext.MandantId.Length > 0 && kontext.ClientSystemId != null && kontext.ClientSystemId.Length > 0 && kontext.WorkplaceId != null && kontext.WorkplaceId.Length > 0)
                        {
                            // The count includes the entry itself, so more than one means a real
                            // duplicate. Checking stops at the first duplicate, and nothing is
                            // written.
                            bool doppelt = kontexte.Where(k => k.MandantId == kontext.MandantId).Where(k => k.ClientSystemId == kontext.ClientSystemId).Where(k => k.WorkplaceId == kontext.WorkplaceId).Count() > 1;

                            if (doppelt)
                            {
                                errormessage = "Der Kontext Mandantid=" + kontext.MandantId + ", ClientsystemId=" + kontext.ClientSystemId + " und ArbeitsplatzId=" + kontext.WorkplaceId + " ist doppelt vorhanden.";
                                break;
                            }
                        }
                        else
                        {
                            errormessage = "Mindestens ein Datensatz hat einen Nullwert. Bitte alle Kontexte mit Inhalten belegen.";
                            break;
                        }
                    }

                    if(errormessage == null)
                    {
                        // The delete, re-insert and connection cleanup run as one unit. The
                        // rethrow below leaves the transaction uncommitted, so disposing it rolls
                        // everything back. The outer catch then turns the exception into
                        // errormessage.
                        using var transaction = _context.Database.BeginTransaction();

                        try
                        {
                            // The connector's contexts are replaced, not merged. Every existing
                            // row is deleted first, so the posted list becomes the complete set.
                            var konts = await _context.KonnektorKontext.Where(k => k.KonnektorId == konnektor.KonnektorId).ToListAsync();
                            if (konts.Count > 0)
                            {
                                _context.KonnektorKontext.RemoveRange(konts);
                                await _context.SaveChangesAsync();
                            }

                            foreach (KonnektorKontextView kontext in kontexte)
                            {
                                KonnektorKontext k = new KonnektorKontext();
                                k.KonnektorId = konnektor.KonnektorId;
                                k.MandantId = kontext.MandantId;
                                k.MandantInternalId = kontext.MandantInternalId;
                                k.ClientSystemId = kontext.ClientSystemId;
                                k.ClientSystemInternalId = kontext.ClientSystemInternalId;
                                k.WorkplaceId = kontext.WorkplaceId;
                                k.WorkplaceInternalId = kontext.WorkplaceInternalId;

                                _context.KonnektorKontext.Add(k);
                                // Changes are saved per row. A failure partway is rolled back by
                                // the transaction.
                                await _context.SaveChangesAsync();
                            }

                            // Client connections are kept only for ClientSystemIds still present
                            // in the posted list. Any other connection of this connector is
                            // removed.
                            List<string> clientsystemIds = kontexte.Select(k => k.ClientSystemId).ToList();
                            var conns = await _context.KonnektorClientConnection.Where(c => c.KonnektorId == konnektor.KonnektorId).ToListAsync();

                            if(conns.Any())
                            {
                                conns = conns.Where(c => !clientsystemIds.Contains(c.ClientSystemId)).ToList();
                                _context.KonnektorClientConnection.RemoveRange(conns);
                                await _context.SaveChangesAsync();
                            }

                            await transaction.CommitAsync();

                            message = "Die Kontexte wurden erfolgreich im TMS übernommen.";
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    errormessage = "Der Konnektor mit der Bezeichnung=\"" + bezeichnung + "\" wurde nicht gefunden.";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.GetBaseException().Message;
            }
        }
        else
        {
            errormessage = "Konnektor Bezeichnung wurde nicht angegeben.";
        }

        return Json(new { errormessage, message });
    }

    /// <summary>
    /// Only parses and renders the rows; nothing is stored here. The client receives the rendered
    /// HTML and the number of accepted rows.
    /// </summary>
    public async Task<IActionResult> ImportKontexte(IFormFile file)
    {
        string? errormessage = null;
        string? content = null;
        int? count = null;

        // A content type containing "csv" is accepted directly. The generic "vnd.ms-excel" type is
        // accepted only together with a .csv extension.
        if (file.ContentType.Contains("csv") || (file.ContentType.Contains("vnd.ms-excel") && Path.GetExtension(file.FileName).Equals(".csv", StringComparison.OrdinalIgnoreCase)))
        {
            try
            {
                // The buffer is pre-sized from file.Length, which the cast limits to int range.
                using (var mStream = new MemoryStream((int)file.Length))
                {
                    await file.CopyToAsync(mStream);
                    mStream.Position = 0;

                    byte[] raw = mStream.ToArray();
                    String s = System.Text.Encoding.UTF8.GetString(raw);
                    if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
                    // CRLF is normalized to LF so both line-ending styles split the same way.
                    var f = s.Replace("\r\n", "\n").Split("\n");

                    List<KonnektorKontext> kontexte = new List<KonnektorKontext>();

                    for (int i = 0; i < f.Length; i++)
                    {
                        string[] k = f[i].Split(';');

                        // Only lines with exactly three semicolon-separated fields are taken.
                        // Other lines, including empty ones, are skipped without an error.
                        if (k.Count() == 3)
                        {
                            string m = k[0];
                            string c = k[1];
                            string w = k[2];

                            // Empty fields become "N/A". For example, "M1;;W1" yields MandantId
                            // "M1", ClientSystemId "N/A" and WorkplaceId "W1".
                            if (m.Length == 0) m = "N/A";
                            if (c.Length == 0) c = "N/A";
                            if (w.Length == 0) w = "N/A";

                            kontexte.Add(new Models.KonnektorKontext
                            {
                                MandantId = m,
                                ClientSystemId = c,
                                WorkplaceId = w
                            });
                        }
                    }

                    content = WriteKontexte(kontexte);
                    count = kontexte.Count;
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
        }
        else
        {
            errormessage = "Die Importdatei \"" + file.FileName + "\" hat nicht das richtige Format.";
        }

        return new JsonResult(new { errormessage, content, count });
    }

    /// <summary>
    /// Builds the context table for configuration import. Every row starts checked.
    /// </summary>
    public string WriteKonfigKontexte(List<KonnektorKontextExport> konKontexte, List<KonnektorKartenterminalExport> konkts)
    {
        string ret = "Keine Kontexte gefunden!";

        if (konKontexte.Count > 0)
        {
            ret = "<table class=\"table table-bordered text-center\">";
            ret += "<thead class=\"table-header sticky-top\">";
            ret += "<tr>";
            ret += "<th>MandantId</th><th>ClientsystemId</th><th>ArbeitsplatzId</th><th>Zugeordnete Kartenterminal</th><th style=\"width:8em\">Importieren?</th>";
            ret += "</tr>";
            ret += "</thead>";
            ret += "<tbody>";
            // Rows are sorted by MandantId, ClientSystemId and ArbeitsplatzId, so the output order
            // does not depend on the input order.
            foreach (KonnektorKontextExport kont in konKontexte.OrderBy(m => m.MandantId).ThenBy(c => c.ClientSystemId).ThenBy(w => w.ArbeitsplatzId))
            {
                ret += "<tr>";
                ret += "<td class=\"mandantid\">" + WebUtility.HtmlEncode(kont.MandantId) + "</td>";
                ret += "<td class=\"clientsystemid\">" + WebUtility.HtmlEncode(kont.ClientSystemId) + "</td>";
                ret += "<td class=\"workplaceid\">" + WebUtility.HtmlEncode(kont.ArbeitsplatzId) + "</td>";

                string kts = "";

                if (kont.LokalKartenterminals.Count > 0)
                {
                    foreach (string kt in kont.LokalKartenterminals)
                    {
                        // Terminal ids without a matching CtId in konkts are skipped rather than
                        // shown.
                        string? kut = konkts.Where(c => c.CtId == kt).Select(c => c.KartenterminalName).FirstOrDefault();
                        if (kut != null) kts += WebUtility.HtmlEncode(kut) + " (lokal)<br/>";
                    }
                }

                if (kont.RemoteKartenterminals.Count > 0)
                {
                    foreach (string kt in kont.RemoteKartenterminals)
                    {
                        string? kut = konkts.Where(c => c.CtId == kt).Select(c => c.KartenterminalName).FirstOrDefault();
                        if (kut != null) kts += WebUtility.HtmlEncode(kut) + " (entfernt)<br/>";
                    }
                }

                if (kont.RemotePinKartenterminals.Count > 0)
                {
                    foreach (string kt in kont.RemotePinKartenterminals)
                    {
                        string? kut = konkts.Where(c => c.CtId == kt).Select(c => c.KartenterminalName).FirstOrDefault();
                        if (kut != null) kts += WebUtility.HtmlEncode(kut) + " (Remote PIN)<br/>";
                    }
                }

                // Each entry ends in "<br/>", so the last five characters are cut. For example,
                // "T1 (lokal)<br/>T2 (entfernt)<br/>" becomes "T1 (lokal)<br/>T2 (entfernt)". An
                // empty string stays empty, so Substring never gets a negative length.
                kts = kts == "" ? "" : kts.Substring(0, kts.Length - 5);

                ret += "<td>" + kts + "</td>";

                ret += "<td><input type=\"checkbox\" class=\"kontextcheck\" checked/></td>";
                ret += "</tr>";
            }
            ret += "</tbody>";
            ret += "</table>";
        }

        return ret;
    }

    /// <summary>
    /// Builds the authentication table. Certificate rows are preselected for import; user/password
    /// rows are not.
    /// </summary>
    public string WriteKonfigAuths(List<KonnektorClientAuthentifikationExport> konauths)
    {
        string ret = "Keine Authentifikationen gefunden!";

        if (konauths.Count > 0)
        {
            ret = "<table class=\"table table-bordered text-center\">";
            ret += "<thead class=\"table-header sticky-top\">";
            ret += "<tr>";
            ret += "<th>ClientSystemId</th><th>Authentifikation</th><th style=\"width:8em\">Importieren?</th>";
            ret += "</tr>";
            ret += "</thead>";
            ret += "<tbody>";
            foreach (KonnektorClientAuthentifikationExport kona in konauths.OrderBy(k => k.ClientSystemId))
            {
                ret += "<tr>";
                ret += "<td class=\"clientsystemid\">" + WebUtility.HtmlEncode(kona.ClientSystemId) + "</td>";
                // A certificate entry is shown by its issuer name. An entry with neither
                // certificate nor user gets only the ClientSystemId cell.
                if (kona.ClientZertifikat != null)
                {
                    byte[] c = Convert.FromBase64String(kona.ClientZertifikat);
                    X509Certificate2 cert = new X509Certificate2(c);
                    ret += "<td>" + WebUtility.HtmlEncode(cert.GetIssuerName()) + "</td>";
                    ret += "<td><input type=\"checkbox\" class=\"authcheck\" checked/></td>";
                }
                else if (kona.ClientBenutzer != null)
                {
                    ret += $"<td>{WebUtility.HtmlEncode(kona.ClientBenutzer)} / {WebUtility.HtmlEncode(kona.ClientPasswort)}</td>";
                    ret += "<td><input type=\"checkbox\" class=\"authcheck\" /></td>";
                }
                ret += "</tr>";
            }
            ret += "</tbody>";
            ret += "</table>";
        }

        return ret;
    }

    /// <summary>
    /// Builds the card terminal table sorted by name. Every terminal starts checked for pairing.
    /// </summary>
    public string WriteKonfigCardterminals(List<KonnektorKartenterminalExport> konkts)
    {
        string ret = "Keine Kartenterminals gefunden!";

        if(konkts.Count > 0)
        {
            ret = "<table class=\"table table-bordered text-center\">";
            ret += "<thead class=\"table-header sticky-top\">";
            ret += "<tr>";
            ret += "<th>Kartenterminal</th><th>MAC-Adresse</th><th style=\"width:8em\">Pairen?</th>";
            ret += "</tr>";
            ret += "</thead>";
            ret += "<tbody>";
            foreach (KonnektorKartenterminalExport kt in konkts.OrderBy(k => k.KartenterminalName))
            {
                ret += "<tr>";
                ret += "<td class=\"ktname\">" + WebUtility.HtmlEncode(kt.KartenterminalName) + "</td>";
                ret += "<td class=\"macaddress\">" + WebUtility.HtmlEncode(kt.MACAdresse) + "</td>";
                ret += "<td><input type=\"checkbox\" class=\"ktcheck\" checked/></td>";
                ret += "</tr>";
            }
            ret += "</tbody>";
            ret += "</table>";
        }

        return ret;
    }
}
