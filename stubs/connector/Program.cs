// Stand-in for the connector devices (Konnektoren) the program manages: one process answers for
// several connectors, each on its own loopback address, with self-signed TLS:
//   443  connector.sds (service directory) and the SOAP services EventService, CardService, CertificateService
//   80   connector.sds without TLS (connectors whose HttpSDS is "http")
//   8500 Secunet-type management REST (vendors SECUN and EHEXP), 8443 Rise-type REST (RISEG),
//   9443 KoCo-type management (KOCOC).
// Every answer comes from the connector's in-memory state (State.cs); nothing is kept on disk.
// Start: dotnet run --project stubs/connector -- [--connectors 127.0.0.2=SECUN,127.0.0.3=RISEG,...] [--sds-port 443] [--http-port 80]
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Server.Kestrel.Https;

namespace ConnectorStub;

public static class Program
{
    public static readonly Dictionary<string, Connector> Connectors = new();
    public static int SdsPort = 443;
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, IncludeFields = false };

    public static void Main(string[] args)
    {
        string list = "127.0.0.2=SECUN,127.0.0.3=RISEG,127.0.0.4=KOCOC,127.0.0.5=EHEXP";
        int httpPort = 80;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--connectors") list = args[i + 1];
            if (args[i] == "--sds-port") SdsPort = int.Parse(args[i + 1]);
            if (args[i] == "--http-port") httpPort = int.Parse(args[i + 1]);
        }
        foreach (var item in list.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = item.Split('=');
            if (!parts[0].StartsWith("127.")) throw new ArgumentException("Nur Loopback-Adressen (127.x.x.x): " + parts[0]);
            Connectors[parts[0]] = Connector.Create(parts[0], parts[1]);
        }

        var certificate = SelfSigned(Connectors.Keys);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var k in Connectors.Values)
            {
                var ip = IPAddress.Parse(k.Ip);
                kestrel.Listen(ip, httpPort);
                int restPort = k.Vendor switch { "RISEG" => 8443, "KOCOC" => 9443, _ => 8500 };
                foreach (var port in new[] { SdsPort, restPort })
                {
                    kestrel.Listen(ip, port, o => o.UseHttps(new HttpsConnectionAdapterOptions
                    {
                        ServerCertificate = certificate,
                        ClientCertificateMode = ClientCertificateMode.AllowCertificate,
                        ClientCertificateValidation = (_, _, _) => true
                    }));
                }
            }
        });
        var app = builder.Build();
        Sds.Map(app);
        Secunet.Map(app);
        Rise.Map(app);
        KoCo.Map(app);
        Terminals.Map(app);
        Console.WriteLine("Konnektor-Stand-in: " + string.Join(", ", Connectors.Values.Select(k => $"{k.Ip} {k.Vendor}")));
        app.Run();
    }

    /// <summary>The connector that owns the local address of the request, if it is of one of the given vendors.</summary>
    public static Connector For(HttpContext ctx, params string[] vendors)
    {
        var ip = ctx.Connection.LocalIpAddress?.MapToIPv4().ToString();
        if (ip != null && Connectors.TryGetValue(ip, out var k) && (vendors.Length == 0 || vendors.Contains(k.Vendor))) return k;
        return null;
    }

    public static IResult JsonOf(object value, int status = 200) => Results.Json(value, Json, statusCode: status);

    public static async Task<T> Body<T>(HttpRequest request)
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(request.Body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException)
        {
            return default;
        }
    }

    public static long Ms(DateTime t) => new DateTimeOffset(t.ToUniversalTime()).ToUnixTimeMilliseconds();

    /// <summary>'%' is a wildcard for any text, as in the connectors' log search.</summary>
    public static bool Like(string text, string pattern)
    {
        if (string.IsNullOrEmpty(pattern)) return true;
        var regex = "^" + string.Join(".*", pattern.Split('%').Select(System.Text.RegularExpressions.Regex.Escape)) + "$";
        return System.Text.RegularExpressions.Regex.IsMatch(text, regex, System.Text.RegularExpressions.RegexOptions.Singleline);
    }

    /// <summary>Backup archive: a DER SEQUENCE of the password hash and the configuration.</summary>
    public static byte[] Archive(Connector k, string password)
    {
        var w = new System.Formats.Asn1.AsnWriter(System.Formats.Asn1.AsnEncodingRules.DER);
        using (w.PushSequence())
        {
            w.WriteOctetString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password ?? "")));
            w.WriteOctetString(k.Export());
        }
        return w.Encode();
    }

    /// <summary>The configuration in an archive, or null when the password does not match or the file is no archive.</summary>
    public static Connector.Archive Unpack(byte[] archive, string password)
    {
        try
        {
            var r = new System.Formats.Asn1.AsnReader(archive, System.Formats.Asn1.AsnEncodingRules.DER).ReadSequence();
            var hash = r.ReadOctetString();
            var data = r.ReadOctetString();
            if (!hash.SequenceEqual(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password ?? "")))) return null;
            return Connector.Read(data);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static X509Certificate2 SelfSigned(IEnumerable<string> ips)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Konnektor-Stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        foreach (var ip in ips) san.AddIpAddress(IPAddress.Parse(ip));
        request.CertificateExtensions.Add(san.Build());
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }
}
