// Stand-in for connector devices: the Secunet-type management REST interface (port 8500; also the
// eHex connectors), JSON with a bearer token from the login, answered from the connector's state.
using APISecunetConnector.APIModel;

namespace ConnectorStub;

/// <summary>
/// Imitates a management REST interface for connectors whose vendor is in Vendors. Login checks the
/// user, forces a change of an expired password and stores a random bearer token in k.Sessions.
/// Every other route goes through Auth, which answers 404 for an unknown connector and 401 without
/// a known token. Handlers read or change the connector's shared state only under k.Lock and map it
/// to the API model types. Info-model entities are addressed by InternalId, while terminal
/// references arrive as internal ids and are stored as CtIds through CtId and InternalOf. Backup
/// import first answers 300 with a confirmation token and imports only when called again with it;
/// deleting an entity also drops every call context that names it.
/// </summary>
public static class Secunet
{
    private static readonly string[] Vendors = { "SECUN", "EHEXP" };
    private static readonly System.Globalization.CultureInfo De = new("de-DE");

    /// <summary>The connector when the request carries a valid token; otherwise the refusal to send.</summary>
    internal static (Connector, IResult) Auth(HttpContext ctx)
    {
        var k = Program.For(ctx, Vendors);
        if (k == null) return (null, Results.NotFound());
        var header = ctx.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header[7..] : null;
        if (token == null || !k.Sessions.ContainsKey(token)) return (null, Program.JsonOf(new { message = "Nicht angemeldet" }, 401));
        return (k, null);
    }

    private static CAPIKartenterminal Terminal(Connector k, Terminal t) => new()
    {
        internalId = t.InternalId, cardTerminaId = t.CtId, ipAddress = t.Ip, port = t.Port, macAddress = t.Mac, hostname = t.Hostname,
        label = t.Hostname, correlation = t.Correlation, connected = t.Connected, physical = true, slotCount = t.Slots,
        slotInfos = k.Cards.Where(c => c.CtId == t.CtId).Select(c => Card(k, c)).ToList()
    };

    private static CAPIKarte Card(Connector k, Card c) => new()
    {
        cardhandle = c.Handle, iccsn = c.Iccsn, type = c.Type, slotNo = c.Slot, commonName = c.Holder, generation = "G2.1",
        insertTime = Program.Ms(c.InsertTime), expirationDate = Program.Ms(c.Expiry), hasEccCert = true,
        cardTerminal = c.CtId, cardTerminalHostname = k.Terminals.FirstOrDefault(t => t.CtId == c.CtId)?.Hostname,
        cardTerminalMacAddress = k.Terminals.FirstOrDefault(t => t.CtId == c.CtId)?.Mac
    };

    private static string CtId(Connector k, string internalId) => k.Terminals.FirstOrDefault(t => t.InternalId == internalId)?.CtId;
    private static string InternalOf(Connector k, string ctId) => k.Terminals.FirstOrDefault(t => t.CtId == ctId)?.InternalId;

    private static CAPIMandant Mandant(Connector k, Entity m) => new()
    {
        internalId = m.InternalId, mandantId = m.Id, assignedCardTerminalInternalIds = m.CtIds.Select(c => InternalOf(k, c)).ToList(),
        managedSmbs = m.Smbs.Select(i => new CAPIManagedSmbMgmt { iccsn = i }).ToList(), remotePinCardTerminals = new()
    };

    private static CAPIClientsystem ClientSystem(Connector k, Entity s) => new()
    {
        internalId = s.InternalId, clientSystemId = s.Id, userCredentials = new(),
        certificates = k.ClientCerts.Where(c => c.ClientSystemId == s.Id).Select(c => new CAPIClientSystemCertificate { internalId = c.Id, cryptType = "ECC", certificate = c.Pem }).ToList()
    };

    private static CAPIArbeitsplatz Workplace(Connector k, Entity w) => new()
    {
        internalId = w.InternalId, arbeitsplatzId = w.Id, localCardTerminalInternalIds = w.CtIds.Select(c => InternalOf(k, c)).ToList(), remoteCardTerminalInternalIds = new()
    };

    private static List<CAPIAufrufkontextMapping> Contexts(Connector k) => k.Contexts.Select(c => new CAPIAufrufkontextMapping
    {
        mandantInternalId = c.M, mandantId = k.Mandant(c.M)?.Id,
        clientSystemInternalId = c.Cs, clientSystemId = k.ClientSystems.FirstOrDefault(s => s.InternalId == c.Cs)?.Id,
        arbeitsplatzInternalId = c.Wp, arbeitsplatzId = k.Workplaces.FirstOrDefault(w => w.InternalId == c.Wp)?.Id
    }).ToList();

    public static void Map(WebApplication app)
    {
        app.MapPost("/rest/mgmt/ak/konten/login", async (HttpContext ctx) =>
        {
            var k = Program.For(ctx, Vendors);
            if (k == null) return Results.NotFound();
            var login = await Program.Body<CAPIAnmeldedaten>(ctx.Request);
            lock (k.Lock)
            {
                if (login?.username == null || !k.Users.TryGetValue(login.username, out var user) || user.Password != login.password)
                {
                    return Program.JsonOf(new { message = "Benutzername oder Passwort falsch" }, 401);
                }
                if (user.MustChange)
                {
                    if (string.IsNullOrEmpty(login.newPassword)) return Program.JsonOf(new { message = "Das Passwort ist abgelaufen und muss geändert werden" }, 403);
                    user.Password = login.newPassword;
                    user.MustChange = false;
                }
                var token = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
                k.Sessions[token] = user.Name;
                ctx.Response.Headers.Authorization = "Bearer " + token;
                return Results.Ok();
            }
        });

        app.MapPut("/rest/mgmt/ak/konten/profil/passwort", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var change = await Program.Body<CAPIChangePasswortRequest>(ctx.Request);
            lock (k.Lock)
            {
                var user = k.Users[k.Sessions[ctx.Request.Headers.Authorization.ToString()[7..]]];
                if (change == null || change.passwordCurrent != user.Password) return Program.JsonOf(new { message = "Das aktuelle Passwort ist falsch" }, 400);
                if (string.IsNullOrEmpty(change.password) || change.password.Length < 8) return Program.JsonOf(new { message = "Das neue Passwort ist zu kurz" }, 400);
                user.Password = change.password;
                user.MustChange = false;
                return Results.NoContent();
            }
        });

        // Info model
        app.MapGet("/rest/mgmt/ak/info", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIInfomodell
                {
                    mandanten = k.Mandanten.Select(m => Mandant(k, m)).ToList(),
                    clientSystems = k.ClientSystems.Select(s => ClientSystem(k, s)).ToList(),
                    arbeitsplaetze = k.Workplaces.Select(w => Workplace(k, w)).ToList(),
                    kartenTerminals = k.Terminals.Select(t => Terminal(k, t)).ToList(),
                    aufrufkontexte = Contexts(k)
                });
            }
        });

        MapEntities(app, "mandanten", k => k.Mandanten, (k, e) => Mandant(k, e), async (k, e, r) =>
        {
            var m = await Program.Body<CAPIMandant>(r);
            if (m?.mandantId == null) return false;
            e.Id = m.mandantId;
            e.CtIds = (m.assignedCardTerminalInternalIds ?? new()).Select(i => CtId(k, i)).Where(c => c != null).ToList();
            e.Smbs = (m.managedSmbs ?? new()).Select(x => x.iccsn).ToList();
            return true;
        });
        MapEntities(app, "clientsysteme", k => k.ClientSystems, (k, e) => ClientSystem(k, e), async (k, e, r) =>
        {
            var s = await Program.Body<CAPIClientsystem>(r);
            if (s?.clientSystemId == null) return false;
            e.Id = s.clientSystemId;
            return true;
        });
        MapEntities(app, "arbeitsplaetze", k => k.Workplaces, (k, e) => Workplace(k, e), async (k, e, r) =>
        {
            var w = await Program.Body<CAPIArbeitsplatz>(r);
            if (w?.arbeitsplatzId == null) return false;
            e.Id = w.arbeitsplatzId;
            e.CtIds = (w.localCardTerminalInternalIds ?? new()).Select(i => CtId(k, i)).Where(c => c != null).ToList();
            return true;
        });

        app.MapGet("/rest/mgmt/ak/info/aufrufkontexte", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(Contexts(k));
        });
        app.MapPost("/rest/mgmt/ak/info/aufrufkontexte", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var list = await Program.Body<List<CAPIAufrufkontextMappingBackup>>(ctx.Request);
            lock (k.Lock)
            {
                if (list == null) return Program.JsonOf(new { message = "Ungültige Aufrufkontexte" }, 400);
                foreach (var c in list)
                {
                    if (k.Mandant(c.mandantInternalId) == null || !k.ClientSystems.Any(s => s.InternalId == c.clientSystemInternalId) || !k.Workplaces.Any(w => w.InternalId == c.arbeitsplatzInternalId))
                        return Program.JsonOf(new { message = "Unbekannte interne ID im Aufrufkontext" }, 400);
                }
                k.Contexts = list.Select(c => new CallContext { M = c.mandantInternalId, Cs = c.clientSystemInternalId, Wp = c.arbeitsplatzInternalId }).ToList();
                return Results.NoContent();
            }
        });
        app.MapGet("/rest/mgmt/ak/info/backup", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIInfomodellBackup
                {
                    mandanten = k.Mandanten.Select(m => Mandant(k, m)).ToList(),
                    clientSystems = k.ClientSystems.Select(s => ClientSystem(k, s)).ToList(),
                    arbeitsplaetze = k.Workplaces.Select(w => Workplace(k, w)).ToList(),
                    kartenTerminals = k.Terminals.Select(t => new CAPIKartenterminalBackup { internalId = t.InternalId, ipAddress = t.Ip, macAddress = t.Mac, hostname = t.Hostname, port = t.Port }).ToList(),
                    aufrufkontexte = k.Contexts.Select(c => new CAPIAufrufkontextMappingBackup { mandantInternalId = c.M, clientSystemInternalId = c.Cs, arbeitsplatzInternalId = c.Wp }).ToList()
                });
            }
        });

        // Terminals, cards, status
        app.MapGet("/rest/mgmt/ak/dienste/kartenterminals", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(k.Terminals.Select(t => Terminal(k, t)).ToList());
        });
        app.MapGet("/rest/mgmt/ak/dienste/karten", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(k.Cards.Select(c => Card(k, c)).ToList());
        });
        app.MapGet("/rest/mgmt/ak/dienste/status", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIConnectorStatus
                {
                    vpnTiConnected = k.TiUp, vpnTiConnectionStateDate = Program.Ms(k.TiSince),
                    vpnSisConnected = k.SisUp, vpnSisConnectionStateDate = Program.Ms(k.SisSince),
                    restartRequired = k.RebootRequired,
                    operatingStates = k.OpStates.Select(o => new CAPIOperationState
                    {
                        mainCondition = o.Condition, severity = o.Severity.ToUpper(), errorType = o.Type.ToUpper(), value = o.Value,
                        validFrom = Program.Ms(o.ValidFrom), parameters = o.Parameters
                    }).ToList()
                });
            }
        });
        app.MapPut("/rest/mgmt/nk/vpnclient/{vpn}", (HttpContext ctx, string vpn) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (vpn != "TI" && vpn != "SIS") return Results.NotFound();
                if (vpn == "SIS" && !k.SisAvailable) return Program.JsonOf(new { message = "SIS-VPN nicht verfügbar" }, 409);
                k.SetVpn(vpn, true);
                return Results.NoContent();
            }
        });

        // Logs
        app.MapPost("/rest/mgmt/ak/dienste/protokoll/{kind}/{name}/{type}/{from:long}/{to:long}", (HttpContext ctx, string kind, string name, string type, long from, long to) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var q = ctx.Request.Query;
            // from/to in seconds since 1970, severities as their initials ("IWEF").
            var severities = q["severities"].ToString();
            lock (k.Lock)
            {
                var found = k.Logs.Where(l => l.Type == type && Program.Ms(l.Time) / 1000 >= from && Program.Ms(l.Time) / 1000 <= to)
                    .Where(l => severities.Length == 0 || severities.Contains(l.Severity[0]))
                    .Where(l => Program.Like($"topic={l.Topic}%{l.Parameters}", q["searchString"].ToString()))
                    .ToList();
                if (q["ascending"] != "true") found.Reverse();
                if (found.Count == 0) return Results.NotFound();
                if (kind == "anzahl") return Results.Text(found.Count.ToString());
                if (kind != "datei") return Results.NotFound();
                int limit = int.TryParse(q["limit"], out var l) ? l : 10000;
                return Program.JsonOf(found.Take(limit).Select(e => new CAPILogEntry
                {
                    message = string.Join(";", e.Parameters.Split('%', StringSplitOptions.RemoveEmptyEntries).Prepend("topic=" + e.Topic)), severity = e.Severity.ToUpper(), type = e.Type,
                    timestamp = e.Time.ToString("dd.MM.yyyy HH:mm:ss", De), timestampAsDateTime = e.Time.ToString("yyyy-MM-ddTHH:mm:ss.fff"), bytes = "0"
                }).ToList());
            }
        });

        // System: reboot, backup, card service
        app.MapPost("/rest/mgmt/nk/system", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) k.Reboot();
            return Results.NoContent();
        });
        app.MapPost("/rest/mgmt/nk/system/backup-export", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var request = await Program.Body<CAPIBackupRequest>(ctx.Request);
            if (string.IsNullOrEmpty(request?.passwort)) return Program.JsonOf(new { message = "Passwort fehlt" }, 400);
            lock (k.Lock) return Results.File(Program.Archive(k, request.passwort), "application/octet-stream", "backup.bin");
        });
        app.MapPost("/rest/mgmt/nk/system/backup-import", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["backupFile"];
            if (file == null) return Program.JsonOf(new { message = "Backup-Datei fehlt" }, 400);
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var q = ctx.Request.Query;
            lock (k.Lock)
            {
                string confirmation = q["confirmation"];
                if (confirmation == null || !k.Pending.ContainsKey(confirmation))
                {
                    var token = Guid.NewGuid().ToString("N");
                    k.Pending[token] = "backup-import";
                    return Program.JsonOf(new CAPITokenResult { confirmationToken = token, tokenType = "BACKUP_IMPORT" }, 300);
                }
                var archive = Program.Unpack(ms.ToArray(), q["passwort"]);
                if (archive == null) return Program.JsonOf(new { message = "Passwort falsch oder Datei ungültig" }, 400);
                if (q["withTerminalIds"] != "true" && archive.Terminals.Count > 0)
                {
                    return Program.JsonOf(archive.Terminals.Select(t => new CAPIKartenterminal { internalId = t.InternalId, cardTerminaId = t.CtId, hostname = t.Hostname, ipAddress = t.Ip, macAddress = t.Mac }).ToList(), 418);
                }
                k.Pending.Remove(confirmation);
                k.Import(archive, q["cardTerminalIds"].Select(s => s).ToList());
                return Results.NoContent();
            }
        });
        app.MapGet("/rest/mgmt/nk/system/dienste/{service}", (HttpContext ctx, string service) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return k.Services.Contains(service) ? Program.JsonOf(new { name = service, running = true }) : Results.NotFound();
        });
        app.MapPost("/rest/mgmt/nk/system/dienste/{service}/{action}", (HttpContext ctx, string service, string action) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (!k.Services.Contains(service) || (action != "neustart" && action != "aktivierung")) return Results.NotFound();
                k.Log("Info", "OP", $"SYSTEM/SERVICE/{service}/RESTART", $"Aktion={action}");
                return Results.NoContent();
            }
        });

        // Network settings with the intranet routes
        app.MapGet("/rest/mgmt/nk/netzwerk/einstellungen", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPINetzwerkAllgemeinKonfiguration
                {
                    internetMode = k.InternetMode, intranetRoutesMode = "ROUTES", serviceTimeout = 30,
                    clientIntranetRoutes = new CAPIClientIntranetRoutes { route = k.Routes.Select(r => new CAPINetworkNextHopOptionalTuple { network = r.Network, nexthop = r.NextHop }).ToList() }
                });
            }
        });
        app.MapPut("/rest/mgmt/nk/netzwerk/einstellungen", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var net = await Program.Body<CAPINetzwerkAllgemeinKonfiguration>(ctx.Request);
            if (net == null) return Program.JsonOf(new { message = "Ungültige Netzwerkeinstellungen" }, 400);
            var routes = net.clientIntranetRoutes?.route ?? new();
            if (routes.Any(r => !System.Net.IPNetwork.TryParse(r.network, out _))) return Program.JsonOf(new { message = "Ungültiges Netz in der Routingtabelle" }, 400);
            lock (k.Lock)
            {
                k.InternetMode = net.internetMode ?? k.InternetMode;
                k.Routes = routes.Select(r => new Route { Network = r.network, NextHop = r.nexthop }).ToList();
                return Program.JsonOf(net);
            }
        });
    }

    /// <summary>GET list, POST new, GET/PUT/DELETE one entity of the info model.</summary>
    private static void MapEntities(WebApplication app, string name, Func<Connector, List<Entity>> list, Func<Connector, Entity, object> show, Func<Connector, Entity, HttpRequest, Task<bool>> read)
    {
        var path = "/rest/mgmt/ak/info/" + name;
        app.MapGet(path, (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(list(k).Select(e => show(k, e)).ToList());
        });
        app.MapGet(path + "/{id}", (HttpContext ctx, string id) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var e = list(k).FirstOrDefault(x => x.InternalId == id);
                return e == null ? Results.NotFound() : Program.JsonOf(show(k, e));
            }
        });
        app.MapPost(path, async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var e = new Entity();
            if (!await read(k, e, ctx.Request)) return Program.JsonOf(new { message = "Ungültige Daten" }, 400);
            lock (k.Lock)
            {
                if (list(k).Any(x => x.Id == e.Id)) return Program.JsonOf(new { message = $"Die ID {e.Id} ist bereits vergeben" }, 409);
                e.InternalId = k.NextId(name[..2] + "-");
                list(k).Add(e);
                return Program.JsonOf(show(k, e), 201);
            }
        });
        app.MapPut(path + "/{id}", async (HttpContext ctx, string id) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var changed = new Entity { InternalId = id };
            if (!await read(k, changed, ctx.Request)) return Program.JsonOf(new { message = "Ungültige Daten" }, 400);
            lock (k.Lock)
            {
                var e = list(k).FirstOrDefault(x => x.InternalId == id);
                if (e == null) return Results.NotFound();
                e.Id = changed.Id;
                e.CtIds = changed.CtIds;
                e.Smbs = changed.Smbs;
                return Program.JsonOf(show(k, e));
            }
        });
        app.MapDelete(path + "/{id}", (HttpContext ctx, string id) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (list(k).RemoveAll(x => x.InternalId == id) == 0) return Results.NotFound();
                k.Contexts.RemoveAll(c => c.M == id || c.Cs == id || c.Wp == id);
                return Results.NoContent();
            }
        });
    }
}
