// Stand-in for connector devices: the KoCo-type management interface (port 9443, administration/):
// HTML form login with JSESSIONID and an X-TOKEN from the start page, JSON calls (several are GET
// with a JSON body), answered from the connector's state.
using System.Globalization;
using KoCoConnector.APIModel;

namespace ConnectorStub;

public static class KoCo
{
    private static readonly Dictionary<string, string> XTokens = new();   // session -> X-TOKEN
    private static readonly Dictionary<string, string> ImportPasswords = new();   // session -> password of the coming upload
    private static readonly CultureInfo De = new("de-DE");

    internal static (Connector, IResult) Auth(HttpContext ctx)
    {
        var k = Program.For(ctx, "KOCOC");
        if (k == null) return (null, Results.NotFound());
        var session = ctx.Request.Cookies["JSESSIONID"];
        lock (k.Lock)
        {
            if (session == null || !k.Sessions.TryGetValue(session, out var user) || user == "" ||
                !XTokens.TryGetValue(session, out var token) || ctx.Request.Headers["X-TOKEN"] != token)
                return (null, Results.Text("<html><body>Sitzung abgelaufen</body></html>", "text/html", statusCode: 401));
        }
        return (k, null);
    }

    /// <summary>KoCo names of the terminal states.</summary>
    private static readonly Dictionary<string, string> Correlations = new() { ["KNOWN"] = "BEKANNT", ["ASSIGNED"] = "ZUGEWIESEN", ["PAIRED"] = "GEPAIRT", ["ACTIV"] = "AKTIV" };

    private static IResult Terminal(Connector k, string ctId, Func<Terminal, string> action)
    {
        lock (k.Lock)
        {
            var t = k.Term(ctId);
            if (t == null) return Ok(false, "Kartenterminal nicht gefunden: " + ctId);
            var error = action(t);
            return Ok(error == null, error);
        }
    }

    private static IResult Ok(bool ok = true, string message = null) => Program.JsonOf(new CAPIJsonKoCoOKResponse { OK = ok, MESSAGE = message });

    private static string LoginPage(string hint) =>
        $"<html><body><form method=\"post\" action=\"json-retrieve/j_security_check\">{hint}<input name=\"j_username\"/><input name=\"j_password\" type=\"password\"/></form></body></html>";

    private static CAPIJsonKoCoInfomodell Infomodel(Connector k) => new()
    {
        MANDANTEN = k.Mandanten.Select(m => new CAPIJsonKoCoMANDANTEN { ID = m.Id }).ToList(),
        CLIENTSYSTEME = k.ClientSystems.Select(s => new CAPIJsonKoCoCLIENTSYSTEME { ID = s.Id }).ToList(),
        ARBEITSPLAETZE = k.Workplaces.Select(w => new CAPIJsonKoCoARBEITSPLAETZE { ID = w.Id }).ToList(),
        KARTENTERMINALS = k.Terminals.Select(t => new CAPIJsonKoCoKARTENTERMINALS { ID = t.CtId, PHYSICAL = true, SLOT_LIST = Enumerable.Range(1, t.Slots).ToList() }).ToList(),
        CSAPS = k.Contexts.Select(c => new CAPIJsonKoCoCSAPS { ID_M = k.Mandant(c.M).Id, ID_CS = k.ClientSystems.First(s => s.InternalId == c.Cs).Id, ID_AP = k.Workplaces.First(w => w.InternalId == c.Wp).Id }).ToList(),
        CS2M = k.Contexts.Select(c => new CAPIJsonKoCoCS2M { ID_L = k.Mandant(c.M).Id, ID_R = k.ClientSystems.First(s => s.InternalId == c.Cs).Id }).DistinctBy(x => x.ID_L + "|" + x.ID_R).ToList(),
        AP2M = k.Contexts.Select(c => new CAPIJsonKoCoAP2M { ID_L = k.Mandant(c.M).Id, ID_R = k.Workplaces.First(w => w.InternalId == c.Wp).Id }).DistinctBy(x => x.ID_L + "|" + x.ID_R).ToList(),
        KT2M = k.Mandanten.SelectMany(m => m.CtIds.Select(ct => new CAPIJsonKoCoKT2M { ID_L = m.Id, ID_R = ct })).ToList(),
        KT2AP = k.Workplaces.SelectMany(w => w.CtIds.Select(ct => new CAPIJsonKoCoKT2AP { ID_L = w.Id, ID_R = ct })).ToList(),
        SMBEN = k.Mandanten.SelectMany(m => m.Smbs).Distinct().Select(i => new CAPIJsonKoCoSMBEN { ID = k.SmbIds.GetValueOrDefault(i, i), ICCSN = i }).ToList(),
        SMB2M = k.Mandanten.SelectMany(m => m.Smbs.Select(i => new CAPIJsonKoCoSMB2M { ID_L = m.Id, ID_R = k.SmbIds.GetValueOrDefault(i, i) })).ToList(),
        KTE2AP = new(), RPINKTS = new()
    };

    private static string Store(Connector k, CAPIJsonKoCoInfomodell model)
    {
        var mandanten = (model.MANDANTEN ?? new()).Select(m => new Entity { InternalId = m.ID, Id = m.ID }).ToList();
        var systems = (model.CLIENTSYSTEME ?? new()).Select(s => new Entity { InternalId = s.ID, Id = s.ID }).ToList();
        var workplaces = (model.ARBEITSPLAETZE ?? new()).Select(w => new Entity { InternalId = w.ID, Id = w.ID }).ToList();
        foreach (var link in model.KT2M ?? new())
        {
            var m = mandanten.FirstOrDefault(x => x.Id == link.ID_L);
            if (m == null || !k.Terminals.Any(t => t.CtId == link.ID_R)) return $"KT2M: {link.ID_L} -> {link.ID_R} unbekannt";
            m.CtIds.Add(link.ID_R);
        }
        foreach (var link in model.KT2AP ?? new())
        {
            var w = workplaces.FirstOrDefault(x => x.Id == link.ID_L);
            if (w == null || !k.Terminals.Any(t => t.CtId == link.ID_R)) return $"KT2AP: {link.ID_L} -> {link.ID_R} unbekannt";
            w.CtIds.Add(link.ID_R);
        }
        foreach (var link in model.SMB2M ?? new())
        {
            var m = mandanten.FirstOrDefault(x => x.Id == link.ID_L);
            var smb = (model.SMBEN ?? new()).FirstOrDefault(x => x.ID == link.ID_R);
            if (m == null || smb == null) return $"SMB2M: {link.ID_L} -> {link.ID_R} unbekannt";
            m.Smbs.Add(smb.ICCSN);
        }
        var contexts = new List<CallContext>();
        foreach (var c in model.CSAPS ?? new())
        {
            if (!mandanten.Any(m => m.Id == c.ID_M) || !systems.Any(s => s.Id == c.ID_CS) || !workplaces.Any(w => w.Id == c.ID_AP))
                return $"CSAPS: {c.ID_M}/{c.ID_CS}/{c.ID_AP} unbekannt";
            contexts.Add(new CallContext { M = c.ID_M, Cs = c.ID_CS, Wp = c.ID_AP });
        }
        k.Mandanten = mandanten; k.ClientSystems = systems; k.Workplaces = workplaces; k.Contexts = contexts;
        k.SmbIds = (model.SMBEN ?? new()).Where(x => x.ICCSN != null).DistinctBy(x => x.ICCSN).ToDictionary(x => x.ICCSN, x => x.ID);
        return null;
    }

    /// <summary>Page of a list as the paged json-data calls answer it.</summary>
    private static object Page<T>(HttpContext ctx, List<T> all)
    {
        int page = int.TryParse(ctx.Request.Query["page"], out var p) ? p : 1;
        int rows = int.TryParse(ctx.Request.Query["rows"], out var r) ? r : 50;
        return new { total = all.Count, rows = all.Skip((page - 1) * rows).Take(rows).ToList() };
    }

    public static void Map(WebApplication app)
    {
        app.MapGet("/administration/start.htm", (HttpContext ctx) =>
        {
            var k = Program.For(ctx, "KOCOC");
            if (k == null) return Results.NotFound();
            var session = ctx.Request.Cookies["JSESSIONID"];
            lock (k.Lock)
            {
                if (session != null && k.Sessions.TryGetValue(session, out var name) && name != "")
                {
                    var token = XTokens[session];
                    var change = k.Users[name].MustChange ? "<h1>Managementschnittstelle Passwortänderung</h1>" : "<h1>Übersicht</h1>";
                    return Results.Content($"<html><body>{change}<textarea id=\"x-token\" style=\"display:none;\">{token}</textarea></body></html>", "text/html");
                }
                var anonymous = Guid.NewGuid().ToString("N");
                k.Sessions[anonymous] = "";
                ctx.Response.Cookies.Append("JSESSIONID", anonymous, new CookieOptions { Path = "/", Secure = true, HttpOnly = true });
                return Results.Content(LoginPage(""), "text/html");
            }
        });
        app.MapPost("/administration/json-retrieve/j_security_check", async (HttpContext ctx) =>
        {
            var k = Program.For(ctx, "KOCOC");
            if (k == null) return Results.NotFound();
            var form = await ctx.Request.ReadFormAsync();
            var session = ctx.Request.Cookies["JSESSIONID"];
            lock (k.Lock)
            {
                if (session == null || !k.Sessions.ContainsKey(session)) return Results.Content(LoginPage("Sitzung unbekannt"), "text/html");
                if (!k.Users.TryGetValue(form["j_username"].ToString(), out var user) || user.Password != form["j_password"].ToString())
                    return Results.Content(LoginPage("Anmeldung fehlgeschlagen"), "text/html");
                k.Sessions.Remove(session);
                var fresh = Guid.NewGuid().ToString("N");
                k.Sessions[fresh] = user.Name;
                XTokens[fresh] = Guid.NewGuid().ToString("N");
                ctx.Response.Cookies.Append("JSESSIONID", fresh, new CookieOptions { Path = "/", Secure = true, HttpOnly = true });
                return Results.Content("<html><body>OK</body></html>", "text/html");
            }
        });
        app.MapPost("/administration/pages/changepwdsubmit", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var form = await ctx.Request.ReadFormAsync();
            lock (k.Lock)
            {
                var user = k.Users[k.Sessions[ctx.Request.Cookies["JSESSIONID"]]];
                string newPassword = form["newPassword"];
                if (form["password"] != user.Password) return Results.Text("Das aktuelle Passwort ist falsch", statusCode: 400);
                if (string.IsNullOrEmpty(newPassword) || newPassword.Length < 8 || newPassword != form["newPasswordConfirmation"])
                    return Results.Text("Das neue Passwort ist zu kurz oder stimmt nicht überein", statusCode: 400);
                user.Password = newPassword;
                user.MustChange = false;
                return Results.Content("<html><body>Passwort geändert</body></html>", "text/html");
            }
        });

        app.MapGet("/administration/json-data/infomodell", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(Infomodel(k));
        });
        app.MapPost("/administration/json-store/infomodell", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var model = await Program.Body<CAPIJsonKoCoInfomodell>(ctx.Request);
            if (model == null) return Ok(false, "Ungültiges Infomodell");
            lock (k.Lock)
            {
                var error = Store(k, model);
                return error == null ? Ok() : Ok(false, error);
            }
        });

        app.MapPost("/administration/json-data/cardterminals", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(Page(ctx, k.Terminals.Select(t => new CAPIJsonKoCoKARTENTERMINAL
                {
                    CTID = t.CtId, IS_PHYSICAL = "true", MAC_ADRESS = t.Mac, HOSTNAME = t.Hostname, IP_ADRESS = t.Ip, TCP_PORT = t.Port,
                    CORRELATION = Correlations.FirstOrDefault(c => c.Value == t.Correlation).Key ?? t.Correlation, CONNECTED = t.Connected ? "true" : "false", SLOTCOUNT = t.Slots, VALID_VERSION = "true"
                }).ToList()));
            }
        });
        app.MapPost("/administration/json-data/cards", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(Page(ctx, k.Cards.Select(c => new CAPIJsonKoCoKARTE
                {
                    ICCSN = c.Iccsn, CT_ID = c.CtId, CT_HOSTNAME = k.Terminals.FirstOrDefault(t => t.CtId == c.CtId)?.Hostname, CARDHOLDERNAME = c.Holder,
                    CERTEXPIRATIONDATE = c.Expiry.ToString("dd.MM.yyyy", De), INSERTTIME = c.InsertTime.ToString("dd.MM.yyyy HH:mm:ss", De),
                    SLOTNO = c.Slot, TYPE = c.Type == "SMCB" ? "SMC-B" : c.Type, CARDHANDLE = c.Handle
                }).ToList()));
            }
        });

        app.MapPost("/administration/perform/{action}", async (HttpContext ctx, string action) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            switch (action)
            {
                case "connectTI":
                case "connectSIS":
                    lock (k.Lock)
                    {
                        var which = action[7..];
                        if (which == "SIS" && !k.SisAvailable) return Program.JsonOf(new CAPIJsonKoCoOKResponse { OK = false, noSIS = true });
                        k.SetVpn(which, true);
                        return Program.JsonOf(new CAPIJsonKoCoOKResponse { OK = true, noSIS = !k.SisAvailable });
                    }
                case "prepare-cfg-download":
                    var request = await Program.Body<CAPIJsonKoCoExportConfigICCSN>(ctx.Request);
                    lock (k.Lock)
                    {
                        if (request?.iccsn != null && !k.Cards.Any(c => c.Iccsn == request.iccsn && c.Type == "SMCB"))
                            return Program.JsonOf(new CAPIJsonKoCoExportConfigResponse { OK = false });
                        var password = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(9));
                        var token = Guid.NewGuid().ToString("N");
                        k.Backups[token] = Program.Archive(k, password);
                        return Program.JsonOf(new CAPIJsonKoCoExportConfigResponse { OK = true, token = token, password = password });
                    }
                case "add-ct":
                    var add = await Program.Body<CAPIJsonKoCoKartenterminalRequest>(ctx.Request);
                    lock (k.Lock)
                    {
                        if (add?.IP_ADRESS == null) return Ok(false, "IP-Adresse fehlt");
                        if (!k.Terminals.Any(t => t.Ip == add.IP_ADRESS)) k.AddTerminal(add.IP_ADRESS, add.TCP_PORT == 0 ? 4742 : add.TCP_PORT, add.MAC_ADRESS, add.HOSTNAME);
                        return Ok();
                    }
                case "correlate-ct":
                    var correlate = await Program.Body<CAPIJsonKoCoKorrelierenRequest>(ctx.Request);
                    return Terminal(k, correlate?.CTID, t => Terminals.Correlate(k, t, Correlations.GetValueOrDefault(correlate.CORRELATION ?? "", correlate.CORRELATION)));
                case "pair-ct":
                    var pair = await Program.Body<CAPIJsonKoCoKartenterminalPairingRequest1>(ctx.Request);
                    lock (k.Lock)
                    {
                        var t = k.Term(pair?.CtId);
                        if (t == null || t.Correlation == "BEKANNT") return Ok(false, "Kartenterminal nicht gefunden oder nicht zugewiesen");
                        var actionId = Guid.NewGuid().ToString("N");
                        k.Pending[actionId] = "pair " + t.CtId;
                        // The fingerprint is the terminal's MAC address without colons behind a
                        // SHA256 prefix, not a hash of the terminal's certificate as a real
                        // connector shows it.
                        return Program.JsonOf(new CAPIJsonKoCoKartenterminalPairingResponse { OK = true, ACTION_ID = actionId, FINGERPRINT = "SHA256:" + t.Mac.Replace(":", ""), CERT = "CN=" + t.Hostname });
                    }
                case "pair-ct-finishing":
                    var finish = await Program.Body<CAPIJsonKoCoKartenterminalPairingRequest2>(ctx.Request);
                    lock (k.Lock)
                    {
                        var t = k.Term(finish?.CtId);
                        if (t == null || finish.ACTION_ID == null || !finish.FingerprintOK || !k.Pending.Remove(finish.ACTION_ID)) return Ok(false, "Kein Pairing begonnen");
                        var error = Terminals.Correlate(k, t, "GEPAIRT") ?? (finish.Activate ? Terminals.Correlate(k, t, "AKTIV") : null);
                        return Ok(error == null, error);
                    }
                case "connect-ct":
                    var connect = await Program.Body<CAPIJsonKoCoConnectCTID>(ctx.Request);
                    return Terminal(k, connect?.CtId, t => Terminals.Connect(k, t));
                case "delete-ct":
                    var delete = await Program.Body<CAPIJsonKoCoDeleteCTID>(ctx.Request);
                    return Terminal(k, delete?.CTID, t => { k.RemoveTerminal(t); return null; });
                case "delete-clientsystemcertificate":
                    var certDelete = await Program.Body<CAPIJsonKoCoClientCertDelete>(ctx.Request);
                    lock (k.Lock)
                    {
                        k.ClientCerts.RemoveAll(c => c.ClientSystemId == certDelete?.CS_ID);
                        return Ok();
                    }
                default:
                    return Results.NotFound();
            }
        });
        app.MapGet("/administration/download/generate-clientsystemcertificate/{file}", (HttpContext ctx, string file) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var csId = file.EndsWith(".zip") ? file[..^4] : file;
            lock (k.Lock)
            {
                if (!k.ClientSystems.Any(s => s.Id == csId)) return Results.NotFound();
                var cert = k.NewClientCert(csId, Guid.NewGuid().ToString("N")[..12]);
                using var ms = new MemoryStream();
                using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    using (var w = new StreamWriter(zip.CreateEntry(csId + ".txt").Open())) w.Write(cert.Password);
                    using (var p12 = zip.CreateEntry(csId + ".p12").Open()) p12.Write(cert.Pkcs12);
                    using (var w = new StreamWriter(zip.CreateEntry(csId + ".pem").Open())) w.Write(cert.Pem);
                }
                return Results.File(ms.ToArray(), "application/zip", csId + ".zip");
            }
        });
        app.MapPost("/administration/upload/clientsysteme/cert", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["file"];
            string csId = form["CS_ID"];
            if (file == null) return Results.Text("Zertifikatsdatei fehlt", statusCode: 400);
            using var reader = new StreamReader(file.OpenReadStream());
            var pem = await reader.ReadToEndAsync();
            lock (k.Lock)
            {
                if (!k.ClientSystems.Any(s => s.Id == csId)) return Results.Text("Unbekanntes Clientsystem " + csId, statusCode: 400);
                k.AddClientCert(csId, pem);
                return Ok();
            }
        });
        app.MapGet("/administration/download/config/config.p7e", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                string token = ctx.Request.Query["token"];
                return token != null && k.Backups.Remove(token, out var data) ? Results.File(data, "application/pkcs7-mime", "config.p7e") : Results.NotFound();
            }
        });

        // Import of a configuration: prepare (password) -> upload -> persist AK -> persist KT -> persist NK -> reboot.
        app.MapGet("/administration/perform/{action}", async (HttpContext ctx, string action) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var session = ctx.Request.Cookies["JSESSIONID"];
            switch (action)
            {
                case "reboot":
                    lock (k.Lock) k.Reboot();
                    return Ok();
                case "restart-card-service":
                    lock (k.Lock)
                    {
                        if (!k.Services.Contains("CARD")) return Ok(false, "Kartendienst nicht vorhanden");
                        k.Log("Info", "OP", "SYSTEM/SERVICE/CARD/RESTART", "");
                        return Ok();
                    }
                case "prepare-cfg-upload":
                    var pw = await Program.Body<CAPIJsonKoCoImportConfigRequest1>(ctx.Request);
                    lock (k.Lock) ImportPasswords[session] = pw?.ImportPw;
                    return Ok(pw?.ImportPw != null);
                case "persist-ak-cfg":
                case "persist-kt-cfg":
                case "persist-nk-cfg":
                    var step = await Program.Body<CAPIJsonKoCoImportConfigRequest4>(ctx.Request);
                    lock (k.Lock)
                    {
                        if (step?.CfgReference == null || !k.Backups.TryGetValue(step.CfgReference, out var data)) return Ok(false, "Unbekannte Konfigurationsreferenz");
                        var archive = Connector.Read(data);
                        if (action == "persist-ak-cfg")
                        {
                            // Konnektor_C_SAK_AUT_FINGERPRINT is a fixed value, not the
                            // fingerprint of the connector's own certificate that a real connector
                            // reports here.
                            return Program.JsonOf(new CAPIJsonKoCoImportConfigResponse3
                            {
                                OK = true, CfgReference = step.CfgReference, Konnektor_C_SAK_AUT_FINGERPRINT = "00:11:22:33",
                                CT_CONFIGS = archive.Terminals.Select(t => new CAPIJsonKoCoImportCTID { CTID = t.CtId }).ToList()
                            });
                        }
                        if (action == "persist-kt-cfg")
                        {
                            k.Import(archive, (step.CT_CONFIGS ?? new()).Select(c => c.CTID).ToList());
                            return Ok();
                        }
                        k.Backups.Remove(step.CfgReference);
                        k.Routes = archive.Routes;
                        return Ok();
                    }
                default:
                    return Results.NotFound();
            }
        });
        app.MapPost("/administration/upload/config", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["backupFile"];
            using var ms = new MemoryStream();
            if (file != null) await file.CopyToAsync(ms);
            lock (k.Lock)
            {
                ImportPasswords.TryGetValue(ctx.Request.Cookies["JSESSIONID"], out var password);
                var archive = Program.Unpack(ms.ToArray(), password);
                if (archive == null) return Ok(false, "Die Sicherung konnte nicht entschlüsselt werden");
                var reference = Guid.NewGuid().ToString("N");
                k.Backups[reference] = System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(archive, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }));
                // SigningTime is the moment of the upload and Certificate a fixed name; neither is
                // read from the signature of the uploaded backup, as a real connector would report
                // them.
                return Program.JsonOf(new CAPIJsonKoCoImportConfigResponse2 { OK = true, CfgReference = reference, SigningTime = DateTime.Now, Certificate = "CN=Konnektor-Stand-in" });
            }
        });

        app.MapGet("/administration/json-arraydata/operationalstates", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(k.OpStates.Where(o => o.Value).Select(o => new CAPIJsonKoCoStatusOperationalState
                {
                    OPERATIONALSTATE__TIMESTAMP = o.ValidFrom.ToString("yyyy-MM-ddTHH:mm:ss"), OPERATIONALSTATE__CONDITION = o.Condition,
                    OPERATIONALSTATE__TYPE = o.Type.ToUpper(), OPERATIONALSTATE__SEVERITY = o.Severity.ToUpper(),
                    OPERATIONALSTATE__PARAMETERS = string.Join(";", o.Parameters.Select(p => p.Key + "=" + p.Value))
                }).ToList());
            }
        });
        app.MapPost("/administration/json-data/log/{type}/{name}", (HttpContext ctx, string type, string name) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var rows = k.Logs.Where(l => type == "sys" || l.Type.Equals(type, StringComparison.OrdinalIgnoreCase)).OrderByDescending(l => l.Time).ThenByDescending(l => l.Id)
                    .Select(l => new CAPIJsonKoCoProtokolleintragRow
                    {
                        ID = l.Id, TIMESTAMP = l.Time.ToString("dd.MM.yyyy HH:mm:ss.fff", De), SEVERITY = l.Severity.ToUpper(), TEXT = l.Topic, PARAMETERS = l.Parameters
                    }).ToList();
                return Program.JsonOf(Page(ctx, rows));
            }
        });

        app.MapGet("/administration/json-retrieve/systeminformation", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(new CAPIJsonKoCoSystemInformation { RebootState = k.RebootRequired ? "reboot_required" : "no_reboot_required", Services = k.Services.ToList() });
        });
        app.MapGet("/administration/json-retrieve/lanwanservice", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIJsonKoCoNetzwerkKonfiguration
                {
                    ANLW_INTRANET_ROUTES_MODUS = "ROUTES",
                    ANLW_LEKTR_INTRANET_ROUTES = k.Routes.Select(r => new ANLW_LEKTR_INTRANET_ROUTE { SEGMENT = r.Network, HOP = r.NextHop }).ToList()
                });
            }
        });
        app.MapPost("/administration/json-store/lanwanservice", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var config = await Program.Body<CAPIJsonKoCoNetzwerkKonfiguration>(ctx.Request);
            if (config == null) return Ok(false, "Ungültige Konfiguration");
            var routes = config.ANLW_LEKTR_INTRANET_ROUTES ?? new();
            if (routes.Any(r => !System.Net.IPNetwork.TryParse(r.SEGMENT, out _))) return Ok(false, "Ungültiges Netz in der Routingtabelle");
            lock (k.Lock) k.Routes = routes.Select(r => new Route { Network = r.SEGMENT, NextHop = r.HOP }).ToList();
            return Ok();
        });
    }
}
