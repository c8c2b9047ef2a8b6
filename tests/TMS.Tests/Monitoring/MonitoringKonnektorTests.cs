/*
 * Runs the monitoring service's connector events against a separate connector stub process and
 * checks the history rows they leave. KonnektorFixture starts the stub once per test class, waits
 * until it accepts connections, then creates the database. Each test seeds its own connector
 * groups through GruppeAsync, then RunAsync builds a new event action, invokes the service's
 * private event step and reads back the stored JSON result. The stub, database and SMTP capture
 * are shared by all tests of the class, so each test uses group and action names of its own and
 * never matches rows left by another.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using BRIRENEX.Controllers;
using BRIRENEX.Konnektor.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Monitoring;

/// <summary>
/// Connector events. Without a Konnektor licence the running service deletes due connector
/// actions before they run (that check stays), so these tests hand each action to the service's
/// own event step (executeProcess) the way ScheduleWorker does after the licence check, against
/// a connector stand-in of their own (stubs/connector) on this class's loopback network.
/// </summary>
public sealed class KonnektorFixture : IAsyncLifetime
{
    /// <summary>
    /// Picks a per-run prefix in the loopback range, with both middle octets between 1 and 249, for
    /// example "127.17.203."; being static, it is the same prefix for the fixture and for the
    /// addresses the tests build.
    /// </summary>
    public static readonly string Net = $"127.{Random.Shared.Next(1, 250)}.{Random.Shared.Next(1, 250)}.";
    public string Secunet => Net + "2";
    public string Rise => Net + "3";
    private Process _stub = null!;
    public SmtpCapture Smtp { get; } = new();
    public TmsDatabase Db { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // Derives the build configuration from the test output folder: a base directory ending in
        // "bin/Debug/net10.0/" loses its trailing separator, its parent ends in "bin/Debug", and
        // the name taken is "Debug", so the stub is loaded from the same configuration's output.
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        info.ArgumentList.Add(Path.Combine(TmsProgram.RepositoryRoot, "stubs", "connector", "bin", configuration, "net10.0", "Connector.dll"));
        info.ArgumentList.Add("--connectors");
        // One argument of address=vendor pairs, comma separated, tells the stub which vendor id to
        // answer as on each address.
        info.ArgumentList.Add($"{Secunet}=SECUN,{Rise}=RISEG");
        _stub = Process.Start(info)!;
        // The redirected pipes are read asynchronously without handlers, which keeps them drained
        // so the stub cannot block on a full pipe.
        _stub.BeginOutputReadLine();
        _stub.BeginErrorReadLine();
        // Readiness is polled every 200 ms by opening a TCP connection to the RISEG address on
        // port 8443; the first success ends the loop.
        var until = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            // Once the 60-second deadline has passed the exception filter no longer matches, so
            // the SocketException escapes and InitializeAsync fails instead of waiting forever.
            try { using var tcp = new TcpClient(); await tcp.ConnectAsync(Rise, 8443); break; }
            catch (SocketException) when (DateTime.UtcNow < until) { await Task.Delay(200); }
        }
        Db = await TmsDatabase.CreateAsync();
    }

    public async Task DisposeAsync()
    {
        // Kill(true) ends the whole process tree; an exception, for instance when the stub has
        // already exited, is swallowed so the database and SMTP capture are still disposed.
        try { _stub.Kill(true); } catch { }
        await Db.DisposeAsync();
        await Smtp.DisposeAsync();
    }
}

public class MonitoringKonnektorTests(KonnektorFixture f) : IClassFixture<KonnektorFixture>
{
    /// <summary>
    /// Creates a group of type Konnektor and one connector per tuple, named group name plus vendor:
    /// "GSmcb" plus "SECUN" gives "GSmcbSECUN", the Bezeichnung later lookups use. With no tuples
    /// only the group is stored.
    /// </summary>
    private async Task<int> GruppeAsync(string name, params (string Ip, string Vendor, string Passwort, bool Lan, bool Vpn)[] konnektoren)
    {
        await using var context = f.Db.NewContext();
        var gruppe = new Gruppe { Gruppenname = name, Gruppentyp = "Konnektor", Beschreibung = "" };
        context.Gruppe.Add(gruppe);
        foreach (var k in konnektoren)
        {
            var konnektor = new Konnektor
            {
                Bezeichnung = name + k.Vendor, Konnektorname = name + k.Vendor, IPAddress = k.Ip, Benutzer = "admin", Passwort = k.Passwort, HttpSDS = "https",
                LANStatus = k.Lan, TIStatus = k.Vpn, SISStatus = k.Vpn, LANTimestamp = DateTime.Now, TITimestamp = DateTime.Now, SISTimestamp = DateTime.Now
            };
            context.Konnektor.Add(konnektor);
            // Saving inside the loop makes the database assign KonnektorId, which the product-info
            // and link rows need; the first save also stores the group added above, so GruppeId is
            // set by then.
            await context.SaveChangesAsync();
            context.KonnektorProduktInfo.Add(new KonnektorProduktInfo { KonnektorId = konnektor.KonnektorId, ProductVendorID = k.Vendor, ProductCode = "", ProductName = "", ProductType = "", ProductTypeVersion = "", ProductVendorName = "", ProductVersion = "", InformationDate = DateTime.Now });
            context.KonnektorGruppe.Add(new KonnektorGruppe { GruppeId = gruppe.GruppeId, KonnektorId = konnektor.KonnektorId });
        }
        await context.SaveChangesAsync();
        return gruppe.GruppeId;
    }

    /// <summary>One run of the event step for a new action, as the service does it; returns the history row.</summary>
    private async Task<(Ereignishistorie Historie, JsonElement Ergebnis)> RunAsync(string aktionsname, string ereignisname, int gruppeId, string? parameterWert = null)
    {
        // A private service container whose scopes each get a new context on the test database,
        // reaching the controller through IServiceScopeFactory.
        var services = new ServiceCollection();
        services.AddScoped<TMSContext>(_ => f.Db.NewContext());
        await using var provider = services.BuildServiceProvider();
        var configuration = new ConfigurationBuilder().Build();
        var mail = new EmailSender(new EmailAttributes { host = "127.0.0.1", port = f.Smtp.Port, enableSSL = 0, accountType = "Basic" });
        var dienst = new MonitoringServiceController(provider.GetRequiredService<IServiceScopeFactory>(), mail, configuration, null!);

        await using var context = f.Db.NewContext();
        // The event must exist exactly once under that name; SingleAsync throws otherwise.
        var ereignis = await context.Ereignis.SingleAsync(e => e.Ereignisname == ereignisname);
        // Active, due now, every day of the week, window from midnight to 23:59:59, 60-minute
        // period. The parameter value is the given one, else the default of the event's first
        // parameter, else null when the event has none.
        var aktion = new Ereignisaktion
        {
            Aktionsname = aktionsname, EreignisId = ereignis.EreignisId, MandantId = -1, GruppeId = gruppeId, ExecutionPeriodInMin = 60, WarningPeriodInMin = 0,
            WindowOfDayStart = TimeSpan.Zero, WindowOfDayEnd = new TimeSpan(23, 59, 59), DaysOfWeek = "1111111", NextExecution = DateTime.Now, Aktiv = true,
            Emails = "monitor@musterfirma.de", Parameterwert = parameterWert ?? (await context.Ereignisparameter.FirstOrDefaultAsync(p => p.EreignisId == ereignis.EreignisId))?.Parameterdefault
        };
        context.Ereignisaktion.Add(aktion);
        await context.SaveChangesAsync();
        // Because this context already tracks the new action, the query yields that same instance
        // with Mandant, Ereignis and Gruppe filled in.
        var geladen = await context.Ereignisaktion.Include(e => e.Mandant).Include(e => e.Ereignis).Include(e => e.Gruppe).SingleAsync(e => e.EreignisaktionId == aktion.EreignisaktionId);
        // The step is non-public, so it is found by reflection; after a rename the null-forgiving
        // lookup leads to a NullReferenceException on Invoke.
        var schritt = typeof(MonitoringServiceController).GetMethod("executeProcess", BindingFlags.NonPublic | BindingFlags.Instance)!;
        // Invoke returns the step's Task, which is awaited so exceptions thrown inside it fail the
        // test.
        await (Task)schritt.Invoke(dienst, [context, geladen])!;

        // A fresh context reads the history from the database rather than from the tracking cache
        // of the context the step used.
        await using var nachher = f.Db.NewContext();
        // Each call creates a new action with its own id, so one run is expected to leave exactly
        // one history row for it.
        var historie = await nachher.Ereignishistorie.SingleAsync(h => h.EreignisaktionId == aktion.EreignisaktionId);
        return (historie, JsonDocument.Parse(historie.EreignisergebnisInJson!).RootElement);
    }

    /// <summary>
    /// Collects the string values of one field from every entry of the three result lists, skipping
    /// lists that are absent or not arrays and entries whose field is missing or not a string. For
    /// {"KonnektorEventResult":[{"Exception":"a"},{"Hint":"b"}],"EventResult":null} and field
    /// Exception the result is ["a"].
    /// </summary>
    private static IEnumerable<string> Texte(JsonElement ergebnis, string feld) =>
        new[] { "KonnektorEventResult", "CardEventResult", "EventResult" }.Where(l => ergebnis.TryGetProperty(l, out var x) && x.ValueKind == JsonValueKind.Array)
            .SelectMany(l => ergebnis.GetProperty(l).EnumerateArray()).Where(e => e.TryGetProperty(feld, out var t) && t.ValueKind == JsonValueKind.String).Select(e => e.GetProperty(feld).GetString()!);

    /// <summary>
    /// Each connector event on a group of two stand-in connectors (LAN, TI and SIS up) and on a
    /// failing group: "offline" = a connector without LAN status at an address nobody serves,
    /// "vpn" = stand-in connectors with TI and SIS down (the stand-in offers no SIS), "leer" = no
    /// connectors at all.
    /// </summary>
    [Theory]
    [InlineData("KonnektorNotReachable", "offline", "OK", "NOK", "keine Verbindung zum Konnektor")]
    [InlineData("RebootKonnektor", "offline", "OK", "NOK", "Fehler beim Neustart")]
    [InlineData("SyncTMSKontexte", "offline", "NOK", "NOK", "Konnektor ist offline")]
    [InlineData("ProveTIStatus", "vpn", "OK", "NOK", "TI-Verbindungsaufnahme wurde initiiert")]
    [InlineData("ProveSISStatus", "vpn", "OK", "NOK", "keine Verbindung über den SIS-VPN-Kanal")]
    [InlineData("ExpiryDateSMCB", "leer", "OK", "NOK", "keine Konnektoren")]
    [InlineData("GetCardInsertTime", "leer", "OK", "NOK", "keine Konnektoren")]
    [InlineData("ProveAndVerifyPinSMCB", "leer", "OK", "NOK", "keine Konnektoren")]
    [InlineData("CardterminalNotConnectedWithKonnektor", "leer", "NOK", "NOK", "keine Konnektoren")]
    public async Task KonnektorEreignisGegenDenStandIn(string ereignis, string schlechtArt, string gutStatus, string schlechtStatus, string fehlertext)
    {
        var gut = await GruppeAsync("G" + ereignis, (f.Secunet, "SECUN", "Konnektor1!", true, true), (f.Rise, "RISEG", "Konnektor1!", true, true));
        // "offline" uses the host ending in 99 on the same prefix, which the stub does not serve;
        // any other value, "leer" here, gives an empty group.
        var schlecht = schlechtArt switch
        {
            "offline" => await GruppeAsync("S" + ereignis, (KonnektorFixture.Net + "99", "SECUN", "Konnektor1!", false, false)),
            "vpn" => await GruppeAsync("S" + ereignis, (f.Secunet, "SECUN", "Konnektor1!", true, false), (f.Rise, "RISEG", "Konnektor1!", true, false)),
            _ => await GruppeAsync("S" + ereignis)
        };
        var (g, gj) = await RunAsync("G-" + ereignis, ereignis, gut);
        var (s, sj) = await RunAsync("S-" + ereignis, ereignis, schlecht);
        // The result JSON is the assertion message, so a wrong status shows the whole stored
        // result.
        Assert.True(gutStatus == g.Fehlerstatus, gj.ToString());
        Assert.True(schlechtStatus == s.Fehlerstatus, sj.ToString());
        // At least one Exception text of the failing run must contain the expected phrase,
        // ignoring case.
        Assert.Contains(Texte(sj, "Exception"), t => t.Contains(fehlertext, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A connector with its VPN down and no user set: the reconnect is not tried and the entry names the missing user.</summary>
    [Theory]
    [InlineData("ProveTIStatus")]
    [InlineData("ProveSISStatus")]
    public async Task VpnOhneBenutzerNenntDenFehlendenBenutzer(string ereignis)
    {
        var gruppe = await GruppeAsync("OhneBenutzer" + ereignis, (f.Secunet, "SECUN", "Konnektor1!", true, false));
        // ExecuteUpdateAsync clears Benutzer directly in the database, finding the row by its
        // group-name-plus-vendor Bezeichnung.
        await using (var context = f.Db.NewContext())
            await context.Konnektor.Where(k => k.Bezeichnung == "OhneBenutzer" + ereignis + "SECUN").ExecuteUpdateAsync(k => k.SetProperty(x => x.Benutzer, (string?)null));
        var (_, j) = await RunAsync("O-" + ereignis, ereignis, gruppe, "true");
        // Hints are gathered from all three result lists; one must start with the expected words.
        Assert.Contains(Texte(j, "Hint"), t => t.StartsWith("Benutzer im Konnektor"));
    }

    /// <summary>
    /// ProveAndVerifyPinSMCB on a group of two connectors, each with its own SMC-B: the one whose
    /// card is VERIFIABLE has that card handled, the one whose card is VERIFIED has none left.
    /// </summary>
    [Fact]
    public async Task SmcbPinJeKonnektorDieEigeneKarte()
    {
        var gruppe = await GruppeAsync("GSmcb", (f.Secunet, "SECUN", "Konnektor1!", true, true), (f.Rise, "RISEG", "Konnektor1!", true, true));
        await using (var context = f.Db.NewContext())
        {
            // Each connector gets a context, an SMC-B card with its own ICCSN and pin status, and
            // a CardService entry whose TLS endpoint points at that connector's own address.
            foreach (var (vendor, iccsn, pinStatus) in new[] { ("SECUN", "80276883110000017222", "VERIFIABLE"), ("RISEG", "80276883110000017999", "VERIFIED") })
            {
                var k = await context.Konnektor.SingleAsync(x => x.Bezeichnung == "GSmcb" + vendor);
                var kontext = new KonnektorKontext { KonnektorId = k.KonnektorId, MandantId = "Mandant1", ClientSystemId = "CS1", WorkplaceId = "AP1" };
                // Both cards share the handle "SMCB-1"; each is tied to its connector only through
                // the KonnektorKontext saved with it.
                context.Add(new KonnektorKarte { KonnektorKontext = kontext, CardHandle = "SMCB-1", CardType = "SMCB", ICCSN = iccsn, CtId = "CT_ID_1", SlotId = "1", PinStatus = pinStatus });
                context.Add(new KonnektorServiceVersion { Version = "8.1.2", EndpointTLS = $"https://{k.IPAddress}/soap/CardService", KonnektorServiceInfo = new KonnektorServiceInfo { KonnektorId = k.KonnektorId, ServiceName = "CardService", Abstract = "" } });
            }
            await context.SaveChangesAsync();
        }
        var (_, j) = await RunAsync("G-Smcb", "ProveAndVerifyPinSMCB", gruppe);
        // Only the ICCSN of the VERIFIABLE card may appear among the card results.
        Assert.Equal(["80276883110000017222"], j.GetProperty("CardEventResult").EnumerateArray().Select(c => c.GetProperty("ICCSN").GetString()));
        // Exactly the connector whose card is VERIFIED must carry the hint that no unverified
        // SMC-B was found.
        Assert.Equal(["GSmcbRISEG"], j.GetProperty("KonnektorEventResult").EnumerateArray()
            .Where(k => k.GetProperty("Hint").GetString() == "Keine nicht verifizierte SMCB im Konnektor gefunden").Select(k => k.GetProperty("KonnektorBezeichnung").GetString()));
    }

    /// <summary>The stand-in takes the new password and the connector row keeps it; a wrong current password is refused.</summary>
    [Fact]
    public async Task KonnektorPasswortWechsel()
    {
        var gut = await GruppeAsync("GPasswort", (f.Rise, "RISEG", "Konnektor1!", true, true));
        // The parameter value is the new password the event should set.
        var (g, gj) = await RunAsync("G-Passwort", "ChangeKonnektorPassword", gut, "Gewechselt1!");
        Assert.True(g.Fehlerstatus == "OK", gj.ToString());
        await using (var context = f.Db.NewContext())
            Assert.Equal("Gewechselt1!", (await context.Konnektor.SingleAsync(k => k.Bezeichnung == "GPasswortRISEG")).Passwort);
        // Back to the stand-in's password through the same event.
        Assert.Equal("OK", (await RunAsync("G-Zurueck", "ChangeKonnektorPassword", gut, "Konnektor1!")).Historie.Fehlerstatus);

        // The stored password differs from the one the stub accepts, so the change must end NOK.
        var schlecht = await GruppeAsync("SPasswort", (f.Rise, "RISEG", "Falsch1Passwort", true, true));
        Assert.Equal("NOK", (await RunAsync("S-Passwort", "ChangeKonnektorPassword", schlecht, "Gewechselt1!")).Historie.Fehlerstatus);
    }
}
