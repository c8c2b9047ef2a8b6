using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using BRIRENEX.Konnektor.Data;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using System.Text;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;
using System.Net.Security;
using System.Net.WebSockets;
using Microsoft.Extensions.Primitives;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Collections.Immutable;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Ocsp;
using TerminalManagementsystem.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Hosting;
using TerminalManagementsystem.Services;
using System.IO;
using static Org.BouncyCastle.Math.EC.ECCurve;
using Microsoft.AspNetCore.StaticFiles;
using System.Xml.XPath;

namespace BRIRENEX.Konnektor.Controllers
{
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs (fields), KonnektorController.TakeoverAndDetails.cs (HtmlText)
        private readonly TerminalManagementsystem.Data.TMSContext _context;
        private IConfiguration _configuration;
        /// <summary>
        /// Static, so it is one export shared by every request and user. ImportKonfig fills it, and
        /// the later import actions read and trim it, so ImportKonfig must run first.
        /// </summary>
        private static KonnektorExport _konnektorExport;
        private static SemaphoreSlim _semaphoreConfig;

        private static string HtmlText(object value) => System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
#endif

        /// <summary>
        /// Builds the card table, sorted by ICCSN, with every row's import checkbox pre-checked. An
        /// empty list yields only the notice text.
        /// </summary>
        public string WriteKonfigCards(List<KonnektorKartenExport> konks)
        {
            string content = "Keine SMC-Bs gefunden!";

            if (konks.Count > 0)
            {
                content = "<table class=\"table table-bordered text-center\">";
                content += "<thead class=\"table-header sticky-top\">";
                content += "<tr>";
                content += "<th>Karte</th><th>ICCSN</th><th>MandantIds</th><th style=\"width:8em\">Importieren?</th>";
                content += "</tr>";
                content += "</thead>";
                content += "<tbody>";
                foreach (KonnektorKartenExport kon in konks.OrderBy(k => k.Icssn))
                {
                    content += "<tr>";
                    content += "<td class=\"ktyp\">" + HtmlText(kon.Kartentyp) + "</td>";
                    content += "<td class=\"iccsn\">" + HtmlText(kon.Icssn) + "</td>";
                    // Each MandantId is encoded on its own, so the <br/> separators stay markup.
                    content += "<td class=\"mandatids\">" + string.Join("<br/>", kon.MandantIds.Select(m => HtmlText(m))) + "</td>";
                    content += "<td><input type=\"checkbox\" class=\"kcheck\" checked/></td>";
                    content += "</tr>";
                }
                content += "</tbody>";
                content += "</table>";
            }
            return content;
        }

        /// <summary>
        /// Reads the uploaded export into the shared field and returns the HTML for all four
        /// tables. On any error content stays null and errormessage holds the reason.
        /// </summary>
        public async Task<IActionResult> ImportKonfig(IFormFile file)
        {
            string errormessage = null;
            string content = null;
            // Only the declared content type is checked, and any type containing "json" passes,
            // for example "application/json". The file content itself is not inspected here.
            if (file.ContentType.Contains("json"))
            {
                //Import datei lesen
                try
                {
                    // This is cleared first so that a failed parse leaves no export from an
                    // earlier file for the later actions to use.
                    _konnektorExport = null;

                    // The file length is cast to int as the initial capacity.
                    using (MemoryStream mStream = new MemoryStream((int)file.Length))
                    {
                        await file.CopyToAsync(mStream);
                        mStream.Position = 0;

                        string str = Encoding.UTF8.GetString(mStream.ToArray());
                        // A file holding the JSON literal null deserializes to null. The next line
                        // then throws, and the message is returned as errormessage.
                        _konnektorExport = JsonSerializer.Deserialize<KonnektorExport>(str);
                        // The sections appear in this order: contexts, authentications, terminals,
                        // cards, separated by rules.
                        content = WriteKonfigKontexte(_konnektorExport.Kontexte, _konnektorExport.Kartenterminals) + "<hr/>";
                        content += WriteKonfigAuths(_konnektorExport.Authentifikationen) + "<hr/>";
                        content += WriteKonfigCardterminals(_konnektorExport.Kartenterminals) + "<hr/>";
                        content += WriteKonfigCards(_konnektorExport.Karten);
                    }
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            else
            {
                errormessage = "Die Konfigurationsdatei \"" + file.FileName + "\" hat nicht das richtige Format.";

            }



            // Both fields may be null. A client tells failure from success by errormessage.
            return new JsonResult(new { errormessage = errormessage, content = content });

        }

        /// <summary>
        /// Sends the selected contexts to the connector and then stores them locally. It returns an
        /// HTML log in message and the last error in errormessage.
        /// </summary>
        public async Task<IActionResult> ImportKonfigKontexte(string kon, List<string> ktxt, List<string> kts)
        {
            string errormessage = null;
            string message = null;
            // The semaphore is created here and nowhere else, so this action must have run before
            // ImportKonfigKartenterminal can wait on it. Each call replaces it with a new one that
            // has one free slot.
            _semaphoreConfig = new SemaphoreSlim(1, 1);
            // With nothing selected, this returns a success note and neither the connector nor the
            // export is touched.
            if (ktxt.Count > 0)
            {

                if (kon != null)
                {
                    try
                    {
                        // This trims the shared export to the selected terminal MACs.
                        // ImportKonfigKartenterminal then removes one entry per call, and it
                        // reports wg once this list is empty.
                        _konnektorExport.Kartenterminals.RemoveAll(k => !kts.Contains(k.MACAdresse));
                        // Selection keys have the form "MandantId:ClientSystemId:ArbeitsplatzId",
                        // for example "M1:CS1:AP1". A context is taken only if all three parts
                        // match exactly.
                        var kontextExport = _konnektorExport.Kontexte.Where(k => ktxt.Contains($"{k.MandantId}:{k.ClientSystemId}:{k.ArbeitsplatzId}")).ToList();
                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            if (konnektor.LANStatus)
                            {
                                List<KonnektorKontextView> kontexte = new List<KonnektorKontextView>();
                                foreach (var kontK in kontextExport)
                                {
                                    kontexte.Add(new KonnektorKontextView { MandantId = kontK.MandantId, ClientSystemId = kontK.ClientSystemId, WorkplaceId = kontK.ArbeitsplatzId });
                                }
                                var kontexteString = JsonSerializer.Serialize(kontexte);
                                var ksc = new TerminalManagementsystem.Controllers.KonnektorServicesController(_context, _configuration);
                                var ktsr = await ksc.SetKonnektorKontexte(kon, konnektor.Benutzer, konnektor.Passwort, kontexteString, true);
                                // The service returns an anonymous object. Serializing it and
                                // reading it back as jres gives typed access to errormessage,
                                // message and konkontexte.
                                var result = System.Text.Json.JsonSerializer.Serialize(ktsr.Value);
                                var jsonres = JsonSerializer.Deserialize<jres>(result);

                                // errormessage wins over message. If the service sets neither, no
                                // line is logged and the local contexts are not written.
                                if (jsonres != null && jsonres.errormessage != null)
                                {
                                    errormessage = jsonres.errormessage;
                                    message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {errormessage}</div></div>";
                                }
                                else if (jsonres != null && jsonres.message != null)
                                {
                                    // This assigns rather than appends, since message is still
                                    // null at this point.
                                    message = $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Import Kontexte: {jsonres.message}</div></div>";
                                    if (jsonres.konkontexte != null)
                                    {
                                        // If the connector returns contexts, they replace the list
                                        // built above before they are stored locally.
                                        kontexteString = jsonres.konkontexte;
                                    }
                                    // Contexts are stored locally only after the connector has
                                    // accepted them.
                                    ktsr = await SetKontexte(kon, kontexteString);
                                    result = System.Text.Json.JsonSerializer.Serialize(ktsr.Value);
                                    jsonres = JsonSerializer.Deserialize<jres>(result);

                                    if (jsonres != null && jsonres.errormessage != null)
                                    {
                                        errormessage = jsonres.errormessage;
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {errormessage}</div></div>";
                                    }
                                }
                            }
                            else
                            {
                                errormessage = $"Der Konnektor \"{kon}\" ist nicht online!";
                                message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {HtmlText(errormessage)}</div></div>";
                            }
                        }
                        else
                        {
                            errormessage = $"Der Konnektor \"{kon}\" wurde nicht in der Konnektorliste gefunden!";
                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {HtmlText(errormessage)}</div></div>";
                        }
                    }
                    catch (Exception e)
                    {
                        errormessage = e.Message;
                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {errormessage}</div></div>";
                    }
                }
                else
                {
                    errormessage = "Es wurden nicht alle notwendigen Parameter übergeben!";
                    message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Kontexte: {errormessage}</div></div>";
                }
            }
            else
            {
                message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Es wurden keine Kontexte ausgewählt!</div></div>";
            }
            return new JsonResult(new { errormessage = errormessage, message = message });
        }

        private async Task SetLokalClientCertificate(string clientsystemid, int konid, string clientCert, string clientUser=null, string clientPasswort=null)
        {
            // This is an upsert keyed by connector ID plus client-system ID, saved at once. An
            // existing row gets its user and password overwritten, with null when none is passed.
            var kcc = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konid).Where(k => k.ClientSystemId == clientsystemid).FirstOrDefaultAsync();
            if (kcc != null)
            {
                kcc.ClientCert = clientCert;
                kcc.ClientUser = clientUser;
                kcc.ClientPasswort = clientPasswort;
                _context.KonnektorClientConnection.Update(kcc);
            }
            else
            {
                kcc = new KonnektorClientConnection { KonnektorId= konid, ClientSystemId=clientsystemid, ClientCert=clientCert, ClientUser=clientUser, ClientPasswort =clientPasswort };
                _context.KonnektorClientConnection.Add(kcc);
            }
            await _context.SaveChangesAsync();
        }
        
        /// <summary>
        /// Uploads the selected client certificates to the connector one by one and mirrors each
        /// accepted certificate into the local KonnektorClientConnection table.
        /// </summary>
        public async Task<IActionResult> ImportKonfigAuthentifikationen(string kon, List<string> cs)
        {
            string errormessage = null;
            string message = "<hr/>";
            if (cs.Count > 0)
            {
                if (kon != null)
                {
                    try
                    {
                        // This trims the shared export to the selected client-system IDs.
                        // Deselected entries are gone until the file is imported again.
                        _konnektorExport.Authentifikationen.RemoveAll(k => !cs.Contains(k.ClientSystemId));
                        var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                        if (konnektor != null)
                        {
                            if (konnektor.LANStatus)
                            {
                                var konnektorService = new TerminalManagementsystem.Controllers.KonnektorServicesController(_context, _configuration);
                                foreach (var auth in _konnektorExport.Authentifikationen)
                                {
                                    JsonResult? ktsr = null;
                                    // An authentication without a certificate is never uploaded.
                                    // ktsr then stays null, and it is reported as "Keine Antwort".
                                    if (auth.ClientZertifikat != null)
                                    {
                                        ktsr = await konnektorService.UploadKonnektorClientCert(konnektor.Bezeichnung, konnektor.Benutzer, konnektor.Passwort, auth.ClientSystemId, auth.ClientZertifikat);
                                    }
                                    if (ktsr != null)
                                    {
                                        var result = System.Text.Json.JsonSerializer.Serialize(ktsr.Value);
                                        var jsonres = JsonSerializer.Deserialize<jres>(result);

                                        if (jsonres != null && jsonres.errormessage != null)
                                        {
                                            errormessage = jsonres.errormessage;
                                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {errormessage}</div></div>";
                                            // The first error from the connector stops the loop,
                                            // and the remaining selected authentications are
                                            // neither uploaded nor stored locally.
                                            break;
                                        }
                                        else if (jsonres != null && jsonres.message != null)
                                        {
                                            // Each successful upload adds five seconds to the
                                            // request, for example three certificates add 15 s.
                                            // The local record is written only after the connector
                                            // has accepted the certificate.
                                            await Task.Delay(5000);
                                            await SetLokalClientCertificate(auth.ClientSystemId, konnektor.KonnektorId, auth.ClientZertifikat);
                                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">{jsonres.message}</div></div>";
                                        }
                                    }
                                    else
                                    {
                                        errormessage = $"Keine Antwort bei Import der Authentifikation!";
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {errormessage}</div></div>";
                                    }
                                }
                            }
                            else
                            {
                                errormessage = $"Der Konnektor \"{kon}\" ist nicht online!";
                                message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {HtmlText(errormessage)}</div></div>";
                            }
                        }
                        else
                        {
                            errormessage = $"Der Konnektor \"{kon}\" wurde nicht in der Konnektorliste gefunden!";
                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {HtmlText(errormessage)}</div></div>";
                        }
                    }
                    catch (Exception e)
                    {
                        errormessage = e.Message;
                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {errormessage}</div></div>";
                    }
                }
                else
                {
                    errormessage = "Es wurden nicht alle notwendigen Parameter übergeben!";
                    message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Import Authentifikationen: {errormessage}</div></div>";
                }
            }
            else
            {
                message += "<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Es wurden keine Authentifikationen ausgewählt!</div></div>";
            }
            
            return new JsonResult(new { errormessage = errormessage, message = message });
        }

        /// <summary>
        /// Pairs one terminal, identified by MAC, with the connector. It deletes the old pairing,
        /// pairs, logs to the protocol, then sets the workplace assignments taken from the export
        /// contexts.
        /// </summary>
        public async Task<IActionResult> ImportKonfigKartenterminal(string kon, string kt)
        {
            string errormessage = null;
            string message = "<hr/>";
            bool wg = false;
            string? ktt = null;

            // Without both MAC and connector name the semaphore is not touched, and wg stays
            // false.
            if (kt!=null && kon!=null) { 
                // A blocking wait on the shared semaphore lets only one pairing run at a time. It
                // also keeps the removal from the shared list and the count check below from
                // overlapping with another request.
                _semaphoreConfig.Wait();
                var ktExport = _konnektorExport?.Kartenterminals.Where(k => k.MACAdresse == kt).FirstOrDefault();
                try
                {
                    var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                    if (konnektor != null)
                    {
                        if (konnektor.LANStatus)
                        {
                            if (ktExport != null)
                            {
                                // The Boarding lookup ignores case. The export lookup above
                                // compares the MAC exactly as given.
                                var boardingkt = await _context.Boarding.Where(b => b.MacAdresse.ToLower() == kt.ToLower()).FirstOrDefaultAsync();

                                if (boardingkt != null)
                                {
                                    ktt = boardingkt.SICCTName;
                                    // The cast to int? yields null when no terminal row exists,
                                    // rather than 0. Protocol entries are written only when an ID
                                    // was found.
                                    int? kartenterminalid = await _context.Kartenterminal.Where(k => k.BoardingId == boardingkt.BoardingId).Select(k => (int?)k.KartenterminalId).FirstOrDefaultAsync();
                                    KartenterminalProtokoll protokoll = new KartenterminalProtokoll(_context);
                                    // Löschen vorhandener Pairings bei Reihenfolge des Pairings im Konnektor
                                    string lokalErrorMessage = null;
                                    // Only Cherry and Worldline terminals have their old pairing
                                    // deleted. For any other manufacturer, lokalErrorMessage stays
                                    // null and the deletion success line is logged.
                                    if (boardingkt.Hersteller == TerminalManagementsystem.Data.MACAddress.getProviderCherry())
                                    {
                                        await CherryKTAttributes.DeletePairing(boardingkt.IpAdresse, boardingkt.Benutzer, boardingkt.Passwort);
                                        // The error is read from static state after the call. null
                                        // means the deletion succeeded.
                                        lokalErrorMessage = CherryKTAttributes.getErrorMessage();
                                    }
                                    else if (boardingkt.Hersteller == TerminalManagementsystem.Data.MACAddress.getProviderWorldline())
                                    {
                                        await OrgaKTAttributes.DeletePairing(boardingkt.IpAdresse, boardingkt.Benutzer, boardingkt.Passwort);
                                        lokalErrorMessage = OrgaKTAttributes.getErrorMessage();
                                    }
                                    if (lokalErrorMessage != null)
                                    {
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": {lokalErrorMessage}</div></div>";
                                    }
                                    else
                                    {
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": Alte Pairinginformationen gelöscht.</div></div>";
                                        if (kartenterminalid != null)
                                        {
                                           await protokoll.Schreibe((int)kartenterminalid, this.User.Identity.Name, "Alte Pairinginformationen gelöscht.");
                                        }
                                    }
                                    // Pairing runs even if deleting the old pairing failed.
                                    var ksc = new TerminalManagementsystem.Controllers.KonnektorServicesController(_context, _configuration);
                                    var ktsr = await ksc.PairingWithKonnektor(boardingkt.SICCTName, kon, null, true);
                                    var result = System.Text.Json.JsonSerializer.Serialize(ktsr.Value);
                                    var jsonres = JsonSerializer.Deserialize<jres>(result);

                                    if (jsonres != null && jsonres.errormessage != null)
                                    {
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": {jsonres.errormessage}</div></div>";
                                    }
                                    else if (jsonres != null && jsonres.message != null)
                                    {
                                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": {jsonres.message}</div></div>";
                                        // The protocol entry is written only after pairing has
                                        // succeeded, and the workplace assignment follows only in
                                        // that case.
                                        if (kartenterminalid != null)
                                        {
                                            await protokoll.Schreibe((int)kartenterminalid, this.User.Identity.Name, jsonres.message);
                                        }
                                        List<GetWorkplaces> workplaces = new List<GetWorkplaces>();
                                        // These are the contexts that list this terminal's CtId as
                                        // a local, remote or remote-PIN terminal. Only their
                                        // workplaces are assigned.
                                        var wkserver = _konnektorExport.Kontexte.Where(k => k.LokalKartenterminals.Contains(ktExport.CtId) || k.RemoteKartenterminals.Contains(ktExport.CtId) || k.RemotePinKartenterminals.Contains(ktExport.CtId)).ToList();
                                        if (wkserver.Count > 0)
                                        {
                                            foreach (var kartenterminalplatz in wkserver)
                                            {
                                                // At most one entry exists per mandant and workplace
                                                // pair. A later context with the same pair
                                                // adds its flags to the existing ones.
                                                // Example: context A has the CtId as local and
                                                // context B as remote, both for M1/AP1. The result
                                                // is apisin=true and apisein=true.
                                                var workp = workplaces.Where(w => w.mandantid == kartenterminalplatz.MandantId).Where(w => w.workplaceid == kartenterminalplatz.ArbeitsplatzId).FirstOrDefault();
                                                if (workp == null)
                                                {
                                                    workplaces.Add(new GetWorkplaces { mandantid = kartenterminalplatz.MandantId, workplaceid = kartenterminalplatz.ArbeitsplatzId, apisin = kartenterminalplatz.LokalKartenterminals.Contains(ktExport.CtId), apisein = kartenterminalplatz.RemoteKartenterminals.Contains(ktExport.CtId), apisrpin = kartenterminalplatz.RemotePinKartenterminals.Contains(ktExport.CtId) });
                                                }
                                                else
                                                {
                                                    workp.apisin = workp.apisin == true || kartenterminalplatz.LokalKartenterminals.Contains(ktExport.CtId);
                                                    workp.apisein = workp.apisein == true || kartenterminalplatz.RemoteKartenterminals.Contains(ktExport.CtId);
                                                    workp.apisrpin = workp.apisrpin == true || kartenterminalplatz.RemotePinKartenterminals.Contains(ktExport.CtId);
                                                }
                                            }
                                        }

                                        // Und set Zuordnung Kartenterminal <-> Arbeitsplatz
                                        var wpskt = System.Text.Json.JsonSerializer.Serialize(workplaces);
                                        ktsr = await ksc.AssociateWorkplacesToKt(boardingkt.SICCTName, konnektor.Bezeichnung, wpskt);

                                        result = System.Text.Json.JsonSerializer.Serialize(ktsr.Value);
                                        jsonres = JsonSerializer.Deserialize<jres>(result);

                                        if (jsonres != null && jsonres.errormessage != null)
                                        {
                                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": {jsonres.errormessage}</div></div>";
                                        }
                                        else if (jsonres != null && jsonres.message != null)
                                        {
                                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-success\">&#10004;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": {jsonres.message}</div></div>";
                                        }
                                    }
                                }
                                else
                                {
                                    message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(ktExport.KartenterminalName)}\": Nicht in der Boarding-Tabelle gefunden.</div></div>";
                                }
                            }
                            else
                            {
                                message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Das Kartentermnial mit der MAC-Adresse \"{HtmlText(kt)}\" wurde nicht gefunden.</div></div>";
                            }
                        }
                        else
                        {
                            errormessage = $"Der Konnektor \"{kon}\" ist nicht online!";
                            message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(kt)}\": {HtmlText(errormessage)}</div></div>";
                        }
                    }
                    else
                    {
                        errormessage = $"Der Konnektor \"{kon}\" wurde nicht in der Konnektorliste gefunden!";
                        message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Kartentermnial \"{HtmlText(kt)}\": {HtmlText(errormessage)}</div></div>";
                    }
                }
                catch (Exception e)
                {
                    errormessage = e.Message;
                    message += $"<div class=\"row\"><div class=\"col-1 text-end\"><b class=\"text-danger\">&#10008;</b></div><div class=\"col-10\">Pairing Kartentreminal \"{HtmlText(kt)}\": {e.Message}</div></div>";
                }
                // The entry is removed even when pairing failed, so a retry with the same MAC
                // finds no export entry and reports "nicht gefunden".
                if (ktExport != null)
                {
                    _konnektorExport.Kartenterminals.Remove(ktExport);
                }
                // wg is true once the last selected terminal has been handled. That holds whatever
                // the outcome, because the entry is removed above even after an error.
                wg = (_konnektorExport?.Kartenterminals.Count == 0);
                _semaphoreConfig.Release();
            }
            else
            {
                errormessage = "Es wurden nicht alle notwendigen Parameter übergeben.";
            }
            // ktt is the SICCT name from Boarding. It stays null if the terminal was not found
            // there or the connector was not usable.
            return new JsonResult(new { errormessage = errormessage, message = message , wg=wg, ktt=ktt}); 
        }

    }
}
