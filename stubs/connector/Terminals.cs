// Stand-in for connector devices: card terminals at the connector (add, assign, pair, activate,
// connect, delete) and client-system certificates, Secunet- and Rise-type; the KoCo-type calls are
// in KoCo.cs. Terminal states: BEKANNT -> ZUGEWIESEN -> GEPAIRT -> AKTIV.
using APISecunetConnector.APIModel;
using RiseConnector.APIModel;

namespace ConnectorStub;

public static class Terminals
{
    /// <summary>Moves a terminal to a state that needs the one before it; null when done, else the refusal text.</summary>
    public static string Correlate(Connector k, Terminal t, string state)
    {
        string[] order = { "BEKANNT", "ZUGEWIESEN", "GEPAIRT", "AKTIV" };
        int from = Array.IndexOf(order, t.Correlation), to = Array.IndexOf(order, state);
        if (to < 0) return "Unbekannte Korrelation " + state;
        if (to > from + 1) return $"Kartenterminal {t.CtId} ist im Zustand {t.Correlation}, nicht {order[to - 1]}";
        t.Correlation = state;
        if (to < 2) t.Connected = false;
        k.Log("Info", "OP", "CT/CORRELATION", $"CtID={t.CtId}%Correlation={state}");
        return null;
    }

    public static string Connect(Connector k, Terminal t)
    {
        if (t.Correlation != "GEPAIRT" && t.Correlation != "AKTIV") return $"Kartenterminal {t.CtId} ist nicht gepairt";
        t.Connected = true;
        k.Log("Info", "OP", "CARD/CONNECTION/UP", $"CtID={t.CtId}");
        return null;
    }

    public static void Map(WebApplication app)
    {
        // Secunet-type
        const string kt = "/rest/mgmt/ak/dienste/kartenterminals";
        IResult Secunet(HttpContext ctx, string id, Func<Connector, Terminal, string> action, int okStatus = 204)
        {
            var (k, refuse) = ConnectorStub.Secunet.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var t = k.Term(id);
                if (t == null) return Program.JsonOf(new { message = "Kartenterminal nicht gefunden: " + id }, 404);
                var error = action(k, t);
                return error == null ? Results.StatusCode(okStatus) : Program.JsonOf(new { message = error }, 409);
            }
        }
        app.MapPost(kt + "/neu/{ip?}", (HttpContext ctx, string ip) =>
        {
            var (k, refuse) = ConnectorStub.Secunet.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (ip != null && !k.Terminals.Any(t => t.Ip == ip)) k.AddTerminal(ip, 4742, null, null);
                return Results.NoContent();
            }
        });
        app.MapPut(kt + "/{id}/zuweisen", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => Correlate(k, t, "ZUGEWIESEN")));
        app.MapDelete(kt + "/{id}/zuweisen", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => Correlate(k, t, "BEKANNT")));
        app.MapPost(kt + "/{id}/pair", (HttpContext ctx, string id) =>
        {
            string confirmation = ctx.Request.Query["confirmation"];
            var (k, refuse) = ConnectorStub.Secunet.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                if (confirmation == null || !k.Pending.Remove(confirmation))
                {
                    var t = k.Term(id);
                    if (t == null) return Program.JsonOf(new { message = "Kartenterminal nicht gefunden: " + id }, 404);
                    var token = Guid.NewGuid().ToString("N");
                    k.Pending[token] = "pair " + t.CtId;
                    return Program.JsonOf(new CAPITokenResult { confirmationToken = token, tokenType = "FINGERPRINT" }, 300);
                }
            }
            return Secunet(ctx, id, (k, t) => Correlate(k, t, "GEPAIRT"));
        });
        app.MapDelete(kt + "/{id}/pair", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => Correlate(k, t, "ZUGEWIESEN")));
        app.MapPut(kt + "/{id}/aktivieren", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => Correlate(k, t, "AKTIV")));
        app.MapDelete(kt + "/{id}/aktivieren", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => t.Correlation == "AKTIV" ? Correlate(k, t, "GEPAIRT") : null));
        app.MapPut(kt + "/{id}/verbinden", (HttpContext ctx, string id) => Secunet(ctx, id, Connect));
        app.MapDelete(kt + "/{id}", (HttpContext ctx, string id) => Secunet(ctx, id, (k, t) => { k.RemoveTerminal(t); return null; }));

        app.MapPost("/rest/mgmt/ak/info/clientsysteme/{id}/zertifikat", async (HttpContext ctx, string id) =>
        {
            var (k, refuse) = ConnectorStub.Secunet.Auth(ctx);
            if (k == null) return refuse;
            var request = await Program.Body<CAPIClientSystemCertificate>(ctx.Request);
            lock (k.Lock)
            {
                var cs = k.ClientSystems.FirstOrDefault(s => s.InternalId == id);
                if (cs == null) return Results.NotFound();
                ClientCert cert;
                if (request?.generateNew == false && request.keystore != null)
                {
                    // Upload of an existing certificate: its PKCS#12 keystore (Base64), with the password sent or none.
                    try
                    {
                        var pkcs12 = Convert.FromBase64String(request.keystore);
                        using var uploaded = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12(pkcs12, request.password);
                        cert = k.AddClientCert(cs.Id, uploaded.ExportCertificatePem(), pkcs12, request.password);
                    }
                    catch (Exception e) when (e is FormatException || e is System.Security.Cryptography.CryptographicException)
                    {
                        return Program.JsonOf(new { message = "Der Keystore konnte nicht gelesen werden" }, 400);
                    }
                }
                else if (request?.generateNew != true || string.IsNullOrEmpty(request.password)) return Program.JsonOf(new { message = "Nur die Erzeugung mit Passwort oder das Einspielen eines Keystores wird unterstützt" }, 400);
                else cert = k.NewClientCert(cs.Id, request.password);
                return Program.JsonOf(new CAPIClientSystemCertificate { internalId = cert.Id, cryptType = "ECC", certificate = cert.Pem }, 201);
            }
        });
        app.MapGet("/rest/mgmt/ak/info/clientsysteme/{id}/zertifikat/{certId}", (HttpContext ctx, string id, string certId) =>
        {
            var (k, refuse) = ConnectorStub.Secunet.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var cs = k.ClientSystems.FirstOrDefault(s => s.InternalId == id);
                var cert = k.ClientCerts.FirstOrDefault(c => c.Id == certId && c.ClientSystemId == cs?.Id);
                return cert == null ? Results.NotFound() : Results.File(cert.Pkcs12, "application/x-pkcs12", cs.Id + ".p12");
            }
        });

        // Rise-type
        IResult Rise(HttpContext ctx, string ctId, Func<Connector, Terminal, string> action)
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var t = k.Term(ctId);
                if (t == null) return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = "Kartenterminal nicht gefunden: " + ctId }, 404);
                var error = action(k, t);
                return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = error == null, message = error }, error == null ? 200 : 409);
            }
        }
        app.MapPost("/api/v1/ctm/terminals/add", async (HttpContext ctx) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            var add = await Program.Body<CAPIJsonRiseCardterminalAdd>(ctx.Request);
            lock (k.Lock)
            {
                if (add?.ipAddress == null) return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = "IP-Adresse fehlt" }, 400);
                if (!k.Terminals.Any(t => t.Ip == add.ipAddress)) k.AddTerminal(add.ipAddress, add.tcpPort ?? 4742, add.macAddress, add.hostname);
                return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = true });
            }
        });
        app.MapPost("/api/v1/ctm/terminals/{action}", async (HttpContext ctx, string action) =>
        {
            var body = await Program.Body<CAPIJsonRiseCardterminalChangeCorrelation>(ctx.Request);
            return action switch
            {
                "assign" => Rise(ctx, body?.ctId, (k, t) => Correlate(k, t, "ZUGEWIESEN")),
                "change-correlation" => Rise(ctx, body?.ctId, (k, t) => Correlate(k, t, body.correlation)),
                "begin-session" => Rise(ctx, body?.ctId, Connect),
                "end-session" => Rise(ctx, body?.ctId, (k, t) => { t.Connected = false; return null; }),
                _ => Results.NotFound()
            };
        });
        app.MapPost("/api/v1/ctm/terminals/pairing/{step}", async (HttpContext ctx, string step) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            var pairing = await Program.Body<CAPIJsonRiseCardterminalPairing>(ctx.Request);
            lock (k.Lock)
            {
                var t = k.Term(pairing?.ctId);
                if (t == null) return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = "Kartenterminal nicht gefunden" }, 404);
                if (step == "initialize")
                {
                    if (t.Correlation == "BEKANNT") return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = "Kartenterminal ist nicht zugewiesen" }, 409);
                    var session = Guid.NewGuid().ToString("N");
                    k.Pending[session] = "pair " + t.CtId;
                    return Program.JsonOf(new CAPIJsonRiseCardterminalPairing { ctId = t.CtId, fingerprint = "SHA256:" + t.Mac.Replace(":", ""), tlsSessionId = session });
                }
                if (step != "finalize" || pairing.tlsSessionId == null || !k.Pending.Remove(pairing.tlsSessionId))
                    return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = false, message = "Kein Pairing begonnen" }, 409);
                var error = Correlate(k, t, "GEPAIRT");
                return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = error == null, message = error });
            }
        });
        app.MapDelete("/api/v1/ctm/terminals", async (HttpContext ctx) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            var body = await Program.Body<CAPIJsonRiseCardterminalAssign>(ctx.Request);
            lock (k.Lock)
            {
                var t = k.Term(body?.ctId);
                if (t == null) return Results.NotFound();
                k.RemoveTerminal(t);
                return Program.JsonOf(new CAPIJsonRiseCardTerminalState { CTID = t.CtId, IP_ADDRESS = t.Ip, MAC_ADDRESS = t.Mac, HOSTNAME = t.Hostname, CORRELATION = "ENTFERNT" });
            }
        });

        app.MapPost("/api/v1/ancl/clientCert", async (HttpContext ctx) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            var request = await Program.Body<CAPIJsonRiseGenClientCertificateRequest>(ctx.Request);
            lock (k.Lock)
            {
                if (request?.clientSystemId == null || !k.ClientSystems.Any(s => s.Id == request.clientSystemId)) return Program.JsonOf(new { message = "Unbekanntes Clientsystem" }, 404);
                var password = string.IsNullOrEmpty(request.keystorePassword) ? Guid.NewGuid().ToString("N")[..12] : request.keystorePassword;
                var cert = k.NewClientCert(request.clientSystemId, password);
                return Program.JsonOf(new CAPIJsonRiseGenClientCertificateResponse
                {
                    id = cert.Id, clientSystemId = cert.ClientSystemId, keystorePassword = password, pemCertificate = cert.Pem,
                    readableCertificate = "CN=" + cert.ClientSystemId, base64EncodedPKCS12 = Convert.ToBase64String(cert.Pkcs12)
                });
            }
        });
        app.MapGet("/api/v1/ancl/clientCert/{clientSystemId}", (HttpContext ctx, string clientSystemId) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock)
            {
                var cert = k.ClientCerts.LastOrDefault(c => c.ClientSystemId == clientSystemId);
                return cert == null ? Results.NotFound() : Program.JsonOf(new CAPIJsonRiseGenClientCertificateResponse
                {
                    id = cert.Id, clientSystemId = cert.ClientSystemId, keystorePassword = cert.Password, pemCertificate = cert.Pem,
                    readableCertificate = "CN=" + cert.ClientSystemId, base64EncodedPKCS12 = cert.Pkcs12 == null ? null : Convert.ToBase64String(cert.Pkcs12)
                });
            }
        });
        app.MapGet("/api/v1/ancl/clientCertList", (HttpContext ctx) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            lock (k.Lock) return Program.JsonOf(k.ClientCerts.Select(c => new CAPIJsonRiseClientCertificate { id = c.Id, clientSystemId = c.ClientSystemId, pemCertificate = c.Pem, readableCertificate = "CN=" + c.ClientSystemId }).ToList());
        });
        app.MapPut("/api/v1/ancl/clientCertList", async (HttpContext ctx) =>
        {
            var (k, refuse) = ConnectorStub.Rise.Auth(ctx);
            if (k == null) return refuse;
            var list = await Program.Body<List<CAPIJsonRiseClientCertificate>>(ctx.Request);
            lock (k.Lock)
            {
                if (list == null) return Program.JsonOf(new { message = "Ungültige Liste" }, 400);
                // Entries with an id the connector knows stay, the others of the connector go; an entry without a known id is an uploaded certificate.
                var added = list.Where(l => l.id == null || !k.ClientCerts.Any(c => c.Id == l.id)).ToList();
                if (added.Any(l => l.pemCertificate == null || !k.ClientSystems.Any(s => s.Id == l.clientSystemId))) return Program.JsonOf(new { message = "Unbekanntes Clientsystem oder Zertifikat fehlt" }, 400);
                k.ClientCerts.RemoveAll(c => !list.Any(l => l.id == c.Id));
                foreach (var l in added) k.AddClientCert(l.clientSystemId, l.pemCertificate);
                return Program.JsonOf(new CAPIJsonRiseSuccessResponse { success = true });
            }
        });
    }
}
