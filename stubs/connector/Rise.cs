// Stand-in for connector devices: the Rise-type REST interface (port 8443, api/v1/), JSON with a
// JSESSIONID cookie from the login, answered from the connector's state.
using RiseConnector.APIModel;

namespace ConnectorStub;

public static class Rise
{
    internal static (Connector, IResult) Auth(HttpContext ctx)
    {
        var k = Program.For(ctx, "RISEG");
        if (k == null) return (null, Results.NotFound());
        var session = ctx.Request.Cookies["JSESSIONID"];
        if (session == null || !k.Sessions.ContainsKey(session)) return (null, Program.JsonOf(new { message = "Nicht angemeldet" }, 401));
        return (k, null);
    }

    private static IResult Ok(string message = null) => Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = true, message = message });
    private static IResult Fail(string message, int status = 400) => Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = message }, status);

    private static CAPIJsonRiseInfomodell Infomodel(Connector k) => new()
    {
        cardTerminals = k.Terminals.Select(t => new CAPIJsonRiseCardTerminal { ctId = t.CtId, hostName = t.Hostname, ipAddress = t.Ip, tcpPort = t.Port, isPhysical = true }).ToList(),
        clientSystems = k.ClientSystems.Select(s => new CAPIJsonRiseClientSystem { clientSystemId = s.Id, authProperties = new() }).ToList(),
        managedSmbs = k.Mandanten.SelectMany(m => m.Smbs).Distinct().Select(i => new CAPIJsonRiseManagedSMCB { iccsn = i }).ToList(),
        workplaces = k.Workplaces.Select(w => new CAPIJsonRiseWorkplace { workplaceId = w.Id, localCardTerminalIds = w.CtIds.ToList(), remoteCardTerminalIds = new() }).ToList(),
        mandants = k.Mandanten.Select(m => new CAPIJsonRiseMandant
        {
            mandantId = m.Id,
            cardTerminalIds = m.CtIds.ToList(),
            clientSystemIds = k.Contexts.Where(c => c.M == m.InternalId).Select(c => k.ClientSystems.First(s => s.InternalId == c.Cs).Id).Distinct().ToList(),
            workplaceIds = k.Contexts.Where(c => c.M == m.InternalId).Select(c => k.Workplaces.First(w => w.InternalId == c.Wp).Id).Distinct().ToList(),
            clientSystemWorkplaces = k.Contexts.Where(c => c.M == m.InternalId).Select(c => new CAPIJsonRiseClientSystemWorkplace
            {
                clientSystemId = k.ClientSystems.First(s => s.InternalId == c.Cs).Id,
                workplaceId = k.Workplaces.First(w => w.InternalId == c.Wp).Id
            }).ToList(),
            managedSmbIccns = m.Smbs.ToList(), remotePinCardTerminals = new()
        }).ToList()
    };

    /// <summary>Replaces the info model; the ids are the internal ids on this dialect. Null when it refers to unknown entries.</summary>
    private static string Store(Connector k, CAPIJsonRiseInfomodell model)
    {
        var mandanten = (model.mandants ?? new()).Select(m => new Entity { InternalId = m.mandantId, Id = m.mandantId, CtIds = m.cardTerminalIds ?? new(), Smbs = m.managedSmbIccns ?? new() }).ToList();
        var systems = (model.clientSystems ?? new()).Select(s => new Entity { InternalId = s.clientSystemId, Id = s.clientSystemId }).ToList();
        var workplaces = (model.workplaces ?? new()).Select(w => new Entity { InternalId = w.workplaceId, Id = w.workplaceId, CtIds = w.localCardTerminalIds ?? new() }).ToList();
        var contexts = new List<CallContext>();
        foreach (var m in model.mandants ?? new())
        {
            foreach (var csw in m.clientSystemWorkplaces ?? new())
            {
                if (!systems.Any(s => s.Id == csw.clientSystemId) || !workplaces.Any(w => w.Id == csw.workplaceId))
                    return $"Mandant {m.mandantId}: Clientsystem {csw.clientSystemId} oder Arbeitsplatz {csw.workplaceId} unbekannt";
                contexts.Add(new CallContext { M = m.mandantId, Cs = csw.clientSystemId, Wp = csw.workplaceId });
            }
        }
        if (mandanten.SelectMany(m => m.CtIds).Concat(workplaces.SelectMany(w => w.CtIds)).Any(ct => !k.Terminals.Any(t => t.CtId == ct)))
            return "Unbekanntes Kartenterminal im Infomodell";
        k.Mandanten = mandanten; k.ClientSystems = systems; k.Workplaces = workplaces; k.Contexts = contexts;
        return null;
    }

    /// <summary>
    /// Any archive that unpacks is reported as verified, with a fixed certificate name and an
    /// export time of now, in this stub; a real connector checks the archive's signature and
    /// reports the signer and the time that the export itself records.
    /// </summary>
    private static CAPIJsonRiseArchiveVerified Verified(Connector.Archive a) => new()
    {
        verificationPassed = true,
        certificate = "CN=Konnektor-Stand-in",
        manifest = new CAPIJsonRiseCardManifest { date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), exporter = "admin" },
        cardTerminalList = a.Terminals.Select(t => new CAPIJsonRiseCardTerminalListItem { identifier = t.CtId, display = $"{t.Hostname} ({t.Ip})" }).ToList()
    };

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/v1/auth/login", async (HttpContext ctx) =>
        {
            var k = Program.For(ctx, "RISEG");
            if (k == null) return Results.NotFound();
            var login = await Program.Body<CAPIJsonRiseLogin>(ctx.Request);
            lock (k.Lock)
            {
                if (login?.user == null || !k.Users.TryGetValue(login.user, out var user) || user.Password != login.password)
                    return Program.JsonOf(new { message = "Anmeldung fehlgeschlagen" }, 401);
                var session = Guid.NewGuid().ToString("N");
                k.Sessions[session] = user.Name;
                ctx.Response.Cookies.Append("JSESSIONID", session, new CookieOptions { Path = "/", Secure = true, HttpOnly = true });
                return Program.JsonOf(new CAPIJsonRiseLoginResponse
                {
                    username = user.Name, passwordChangeRequired = user.MustChange, priority = 1,
                    passwordExpiresOn = DateTime.Today.AddDays(user.MustChange ? 0 : 90).ToString("yyyy-MM-dd"),
                    permissions = new Permissions { role = "ADMIN", permissions = new[] { "ALL" } }
                });
            }
        });
        app.MapPut("/api/v1/users/current/changePassword", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var change = await Program.Body<CAPIJsonRiseChangePassword>(ctx.Request);
            lock (k.Lock)
            {
                var user = k.Users[k.Sessions[ctx.Request.Cookies["JSESSIONID"]]];
                if (change == null || change.currentPassword != user.Password) return Fail("Das aktuelle Passwort ist falsch");
                if (string.IsNullOrEmpty(change.newPassword) || change.newPassword.Length < 8) return Fail("Das neue Passwort ist zu kurz");
                user.Password = change.newPassword;
                user.MustChange = false;
                return Ok();
            }
        });

        app.MapGet("/api/v1/infomodel/config", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(Infomodel(k));
        });
        app.MapPut("/api/v1/infomodel/config", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var model = await Program.Body<CAPIJsonRiseInfomodell>(ctx.Request);
            if (model == null) return Fail("Ungültiges Infomodell");
            lock (k.Lock)
            {
                var error = Store(k, model);
                return error != null ? Fail(error) : Program.JsonOf(Infomodel(k));
            }
        });

        app.MapGet("/api/v1/ctm/state", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIJsonRiseCardTerminalStateList
                {
                    CTM_SUPPORTED_KT_VERSIONS = new() { "1.0.0" },
                    CTM_CT_LIST = k.Terminals.Select(t => new CAPIJsonRiseCardTerminalState
                    {
                        CTID = t.CtId, MAC_ADDRESS = t.Mac, HOSTNAME = t.Hostname, IP_ADDRESS = t.Ip, TCP_PORT = t.Port, CONNECTED = t.Connected,
                        CORRELATION = t.Correlation, IS_PHYSICAL = true, SLOTCOUNT = t.Slots, VALID_VERSION = true,
                        SLOTS_USED = k.Cards.Where(c => c.CtId == t.CtId).Select(c => c.Slot).ToList()
                    }).ToList()
                });
            }
        });
        app.MapGet("/api/v1/card/state", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIJsonRiseKartenListe
                {
                    CM_CARD_LIST = k.Cards.Select(c => new CAPIJsonRiseKarte
                    {
                        cardHandle = c.Handle, cardType = c.Type, iccsn = c.Iccsn, cardTerminalId = c.CtId, cardTerminalSlotNumber = c.Slot,
                        cardHolderName = c.Holder, insertTime = c.InsertTime.ToString("yyyy-MM-ddTHH:mm:ss"), certExpirationDate = c.Expiry.ToString("yyyy-MM-dd"),
                        cardTerminalHostname = k.Terminals.FirstOrDefault(t => t.CtId == c.CtId)?.Hostname
                    }).ToList()
                });
            }
        });

        app.MapGet("/api/v1/status/check", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(new { locked = false, vpnTiConnectionState = k.TiUp ? "up" : "down", vpnSisConnectionState = k.SisUp ? "up" : "down" });
        });
        app.MapGet("/api/v1/mgm/operationalState/errorCondition", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(k.OpStates.Select(o => new CAPIJsonRiseOperationalState
                {
                    active = o.Value, type = o.Type.ToUpper(), severity = o.Severity.ToUpper(), errorCondition = o.Condition,
                    errorConditionWithParameter = o.Condition, validFrom = o.ValidFrom.ToString("yyyy-MM-ddTHH:mm:ss"),
                    description = o.Condition, errorParameterMap = o.Parameters
                }).ToList());
            }
        });
        app.MapPut("/api/v1/vpn/onlineState", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var request = await Program.Body<CAPIJsonRiseVPNConnect>(ctx.Request);
            lock (k.Lock)
            {
                if (request?.targetVpn != "TI" && request?.targetVpn != "SIS") return Fail("Unbekanntes VPN");
                if (request.targetVpn == "SIS" && !k.SisAvailable) return Fail("SIS-VPN nicht verfügbar", 409);
                k.SetVpn(request.targetVpn, request.requestedAction == "CONNECT");
                return Ok();
            }
        });

        app.MapGet("/api/v1/log/{name}/{type}", (HttpContext ctx, string name, string type) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var q = ctx.Request.Query;
            DateTime.TryParse(q["dateFrom"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var from);
            if (!DateTime.TryParse(q["dateTo"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var to)) to = DateTime.MaxValue;
            string message = q["message"];
            lock (k.Lock)
            {
                var found = k.Logs.Where(l => l.Time.ToUniversalTime() >= from && l.Time.ToUniversalTime() <= to)
                    .Where(l => string.IsNullOrEmpty(message) || (l.Topic + " " + l.Parameters).Contains(message))
                    .OrderByDescending(l => l.Time).ToList();
                return Program.JsonOf(found.Select(l => new CAPIJsonRiseSystemProtocol
                {
                    offset = (int)l.Id, timeReported = l.Time.ToString("yyyy-MM-ddTHH:mm:ss.fff"), gematikSeverity = l.Severity.ToUpper(),
                    logtype = l.Type, corrid = l.Id.ToString(), msg = $"{l.Topic} {l.Parameters.Replace('%', ' ')}"
                }).ToList());
            }
        });

        app.MapPost("/api/v1/mgm/reboot", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) k.Reboot();
            return Ok();
        });
        app.MapGet("/api/v1/mgm/export", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var password = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(9));
            lock (k.Lock) return Program.JsonOf(new CAPIJsonRiseArchive { base64EncodedArchive = Convert.ToBase64String(Program.Archive(k, password)), password = password });
        });
        app.MapPut("/api/v1/mgm/import/verify", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var archive = await Program.Body<CAPIJsonRiseArchive>(ctx.Request);
            var content = archive?.base64EncodedArchive == null ? null : Program.Unpack(Convert.FromBase64String(archive.base64EncodedArchive), archive.password);
            if (content == null) return Program.JsonOf(new CAPIJsonRiseArchiveVerified { verificationPassed = false, cardTerminalList = new() });
            return Program.JsonOf(Verified(content));
        });
        app.MapPut("/api/v1/mgm/import", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var verify = await Program.Body<CAPIJsonRiseArchiveVerify>(ctx.Request);
            var content = verify?.base64EncodedArchive == null ? null : Program.Unpack(Convert.FromBase64String(verify.base64EncodedArchive), verify.password);
            if (content == null) return Fail("Archiv oder Passwort ungültig");
            lock (k.Lock) k.Import(content, verify.selectedCardTerminals ?? new());
            return Ok();
        });

        app.MapGet("/api/v1/mgm/systemInformation", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(new { rebootState = k.RebootRequired ? "reboot_required" : "no_reboot_required", services = k.Services });
        });
        app.MapPost("/api/v1/mgm/services/{service}/restart", (HttpContext ctx, string service) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (!k.Services.Contains(service)) return Fail("Unbekannter Dienst " + service, 404);
                // The stub restarts nothing and only writes a log entry for the service, while a
                // real connector restarts the named service.
                k.Log("Info", "OP", $"SYSTEM/SERVICE/{service}/RESTART", "");
                return Ok();
            }
        });

        app.MapGet("/api/v1/anlw/lanwan/config", (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                return Program.JsonOf(new CAPIJsonRiseLanWanConfig
                {
                    ANLW_INTERNET_MODUS = k.InternetMode, ANLW_INTRANET_ROUTES_MODUS = "ROUTES", QOS_BANDWIDTH = 0,
                    ANLW_LEKTR_INTRANET_ROUTES = k.Routes.Select(r => new CAPIJsonRiseIntranetRoute { networkSegment = r.Network, nextHop = r.NextHop }).ToList()
                });
            }
        });
        app.MapPut("/api/v1/anlw/lanwan/config", async (HttpContext ctx) =>
        {
            var (k, refuse) = Auth(ctx);
            if (k == null) return refuse;
            var config = await Program.Body<CAPIJsonRiseLanWanConfig>(ctx.Request);
            if (config == null) return Fail("Ungültige Konfiguration");
            var routes = config.ANLW_LEKTR_INTRANET_ROUTES ?? new();
            if (routes.Any(r => !System.Net.IPNetwork.TryParse(r.networkSegment, out _))) return Fail("Ungültiges Netz in der Routingtabelle");
            lock (k.Lock)
            {
                k.InternetMode = config.ANLW_INTERNET_MODUS ?? k.InternetMode;
                k.Routes = routes.Select(r => new Route { Network = r.networkSegment, NextHop = r.nextHop }).ToList();
                return Program.JsonOf(config);
            }
        });
    }
}
