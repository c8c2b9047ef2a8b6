// Stand-in for the card terminals the TMS manages and for the outside card-check service.
// Terminals: WebSocket over TLS on port 443 (Cherry dialect with the subprotocols cobra and
// cobra-smcb, Orga dialect with request/response/notification) and SICCT discovery on UDP 4742,
// each on its own loopback address, from a small in-memory state per terminal.
// Card check: plain HTTP GET on its own loopback address (see CardCheck.cs).
// Start: dotnet run --project stubs/cardterminal -- --cherry 127.0.0.21 --orga 127.0.0.22 --cardcheck 127.0.0.23:8080
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CardTerminalStub;

// Each terminal address is opened as its own HTTPS listener on port 443, sharing one self-signed
// certificate whose alternative names are those addresses. The card-check endpoint listens without
// TLS. Requests are then routed by the local address they arrived on. A WebSocket request is only
// accepted when a terminal owns that address. A Cherry terminal refuses a request without a
// subprotocol with 400. cobra-smcb goes to the SMC-B channel, and any other subprotocol goes to
// the main Cherry loop.
var cherryIps = Arg(args, "--cherry", "127.0.0.21").Split(',', StringSplitOptions.RemoveEmptyEntries);
var orgaIps = Arg(args, "--orga", "127.0.0.22").Split(',', StringSplitOptions.RemoveEmptyEntries);
var cardcheck = Arg(args, "--cardcheck", "127.0.0.23:8080");
var password = Arg(args, "--pin", "12345678");

var terminals = new Dictionary<string, Terminal>();
int n = 1;
foreach (var ip in cherryIps) terminals[ip] = Terminal.Cherry(ip, n++, password);
foreach (var ip in orgaIps) terminals[ip] = Terminal.Orga(ip, n++, password);

var certificate = SelfSignedCertificate(terminals.Keys);
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(o =>
{
    foreach (var ip in terminals.Keys)
        o.Listen(IPAddress.Parse(ip), 443, l => l.UseHttps(certificate));
    var cc = cardcheck.Split(':');
    o.Listen(IPAddress.Parse(cc[0]), int.Parse(cc[1]));
});
var app = builder.Build();
app.UseWebSockets();
CardCheck.Map(app);
app.Use(async (ctx, next) =>
{
    var local = ctx.Connection.LocalIpAddress?.MapToIPv4().ToString() ?? "";
    if (!ctx.WebSockets.IsWebSocketRequest || !terminals.TryGetValue(local, out var terminal))
    {
        await next();
        return;
    }
    var protocol = ctx.WebSockets.WebSocketRequestedProtocols.FirstOrDefault();
    if (terminal.Dialect == "cherry" && protocol == null)
    {
        ctx.Response.StatusCode = 400;
        return;
    }
    using var ws = await ctx.WebSockets.AcceptWebSocketAsync(protocol);
    var connection = new Connection(ws);
    if (terminal.Dialect == "cherry")
    {
        if (protocol == "cobra-smcb") await CherryDialect.SmcbChannel(terminal, connection);
        else await CherryDialect.Run(terminal, connection);
    }
    else await OrgaDialect.Run(terminal, connection);
});

await app.StartAsync();
foreach (var t in terminals.Values) { _ = Discovery.Run(t); _ = Discovery.RunTcp(t); }
Console.WriteLine($"Kartenterminal-Stand-in: Cherry {string.Join(",", cherryIps)}, Orga {string.Join(",", orgaIps)} (wss :443, UDP :4742), Kartenprüfdienst http://{cardcheck}");
await app.WaitForShutdownAsync();

static string Arg(string[] args, string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

static X509Certificate2 SelfSignedCertificate(IEnumerable<string> ips)
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=Kartenterminal", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var san = new SubjectAlternativeNameBuilder();
    foreach (var ip in ips) san.AddIpAddress(IPAddress.Parse(ip));
    request.CertificateExtensions.Add(san.Build());
    using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
}

namespace CardTerminalStub
{
    /// <summary>One WebSocket; sends are serialised because the terminal pushes messages too.</summary>
    public class Connection
    {
        private readonly WebSocket _ws;
        private readonly SemaphoreSlim _send = new(1, 1);
        public Connection(WebSocket ws) { _ws = ws; }

        public async Task SendAsync(string text)
        {
            await _send.WaitAsync();
            try { await _ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { _send.Release(); }
        }

        /// <summary>Next whole frame, or null when the client has gone.</summary>
        public async Task<(WebSocketMessageType type, byte[] data)?> ReceiveAsync()
        {
            var buffer = new byte[65536];
            using var ms = new MemoryStream();
            WebSocketReceiveResult r;
            try
            {
                do
                {
                    r = await _ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) return null;
                    ms.Write(buffer, 0, r.Count);
                } while (!r.EndOfMessage);
            }
            catch (Exception) { return null; }
            return (r.MessageType, ms.ToArray());
        }
    }
}
