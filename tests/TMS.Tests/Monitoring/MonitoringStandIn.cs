/*
 * Starts the card-terminal stub, a fresh database with three terminals in two groups, and the
 * program itself, then logs in as Admin so tests can drive the monitoring pages over HTTP.
 * StartAsync must finish before CreateAsync or WaitForRunAsync are used: CreateAsync posts a new
 * action through the program's form handler, and WaitForRunAsync polls the database until the
 * running service has recorded and released that action.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Monitoring;

/// <summary>
/// The program with its own database, the local SMTP server and the card terminal stand-in
/// (stubs/cardterminal) on a loopback network picked per run: a Cherry terminal on .21, an Orga
/// terminal on .22, the card-check service on .23:8080; .99 serves nothing. Group "KT-Gut" holds
/// the two served terminals, "KT-Schlecht" the one at .99; the Admin is logged in and holds the
/// Monitoring, Konnektoren and API grants behind the licence check.
/// </summary>
public sealed class MonitoringStandIn : IAsyncDisposable
{
    /// <summary>
    /// Drawn independently of KonnektorFixture.Net, both middle octets between 1 and 249.
    /// </summary>
    public static readonly string Net = $"127.{Random.Shared.Next(1, 250)}.{Random.Shared.Next(1, 250)}.";
    public const string Passwort = "Monitor1Passwort";
    private readonly Process _stub;
    /// <summary>
    /// Output and error lines arrive on thread-pool callbacks, so appends are made under a lock on
    /// the builder.
    /// </summary>
    private readonly StringBuilder _stubOutput = new();
    public SmtpCapture Smtp { get; } = new();
    public TmsDatabase Db { get; private set; } = null!;
    public TmsProgram Program { get; private set; } = null!;
    public HttpClient Client => Program.Client;
    public int GutId { get; private set; }
    public int SchlechtId { get; private set; }

    /// <summary>
    /// Private, so an instance only comes from StartAsync.
    /// </summary>
    private MonitoringStandIn(Process stub) => _stub = stub;

    public static async Task<MonitoringStandIn> StartAsync()
    {
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var dll = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "cardterminal", "bin", configuration, "net10.0", "CardTerminalStub.dll");
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in new[] { dll, "--cherry", Net + "21", "--orga", Net + "22", "--cardcheck", Net + "23:8080" }) info.ArgumentList.Add(a);
        var s = new MonitoringStandIn(Process.Start(info)!);
        var started = new TaskCompletionSource();
        s._stub.OutputDataReceived += (_, e) => { lock (s._stubOutput) s._stubOutput.AppendLine(e.Data); if (e.Data?.Contains("Stand-in") == true) started.TrySetResult(); };
        s._stub.ErrorDataReceived += (_, e) => { lock (s._stubOutput) s._stubOutput.AppendLine(e.Data); };
        s._stub.BeginOutputReadLine();
        s._stub.BeginErrorReadLine();
        // Without such a line within 60 seconds WaitAsync throws TimeoutException and StartAsync
        // fails.
        await started.Task.WaitAsync(TimeSpan.FromSeconds(60));

        s.Db = await TmsDatabase.CreateAsync();
        await s.Db.SetPasswordAsync("Admin", Passwort);
        await using (var context = s.Db.NewContext())
        {
            // Local factory for terminal rows sharing user, password, SMC-B PIN and MandantId -1;
            // only address, MAC, name and manufacturer vary.
            Kartenterminal Kt(string ip, string mac, string name, string hersteller) => new()
            {
                MandantId = -1, IpAdresse = ip, MacAdresse = mac, SICCTName = name, Hersteller = hersteller, Benutzer = "admin", Passwort = "12345678",
                ActiveInterface = "ethernet", SerialNumber = "", Version = "", SmcbPin = "12345678", ErreichbarkeitStartzeit = DateTime.Now
            };
            var cherry = Kt(Net + "21", "00:1B:B5:00:00:01", "ORS1-0001", MACAddress.getProviderCherry());
            var orga = Kt(Net + "22", "00:0D:F8:00:00:02", "ORGA6141-0002", MACAddress.getProviderWorldline());
            var fern = Kt(Net + "99", "00:1B:B5:00:00:09", "ORS1-0009", MACAddress.getProviderCherry());
            var gut = new Gruppe { Gruppenname = "KT-Gut", Gruppentyp = "Kartenterminal", Beschreibung = "" };
            var schlecht = new Gruppe { Gruppenname = "KT-Schlecht", Gruppentyp = "Kartenterminal", Beschreibung = "" };
            context.AddRange(cherry, orga, fern, gut, schlecht);
            // Saving first assigns KartenterminalId and GruppeId, which the link rows need.
            await context.SaveChangesAsync();
            context.KartenterminalGruppe.AddRange(
                new KartenterminalGruppe { GruppeId = gut.GruppeId, KartenterminalId = cherry.KartenterminalId },
                new KartenterminalGruppe { GruppeId = gut.GruppeId, KartenterminalId = orga.KartenterminalId },
                new KartenterminalGruppe { GruppeId = schlecht.GruppeId, KartenterminalId = fern.KartenterminalId });
            await context.SaveChangesAsync();
            s.GutId = gut.GruppeId;
            s.SchlechtId = schlecht.GruppeId;
        }

        // Copies the SMTP capture's settings and adds both card-check URLs on the host ending in
        // 23, port 8080.
        var settings = new Dictionary<string, string>(s.Smtp.Settings)
        {
            ["CardCheck:KmsUrl"] = $"http://{Net}23:8080/KMS/Checkcard",
            ["CardCheck:CmsUrl"] = $"http://{Net}23:8080/cms/card/check"
        };
        s.Program = await TmsProgram.StartAsync(s.Db, settings);
        // A successful login answers with a redirect; any other status fails the start.
        Assert.Equal(HttpStatusCode.Redirect, (await s.Program.LoginAsync("Admin", Passwort)).StatusCode);
        await s.Db.GrantAsync("Monitoring", "Konnektoren", "API", "Verbindung");
        return s;
    }

    /// <summary>Creates an event action through Monitoring/Create, due now, for the given event and group.</summary>
    public async Task<string> CreateAsync(string aktionsname, string ereignisname, int gruppeId, string? parameterWert = null, string start = "00:00", string ende = "23:59", string tage = "1111111", DateTime? naechste = null)
    {
        await using var context = Db.NewContext();
        var ereignis = await context.Ereignis.SingleAsync(e => e.Ereignisname == ereignisname);
        var parameter = await context.Ereignisparameter.FirstOrDefaultAsync(p => p.EreignisId == ereignis.EreignisId);
        // NextExecution is sent in the form's minute format, so seconds are dropped; start and end
        // are "HH:mm" strings and the days a seven-character mask.
        var form = new Dictionary<string, string>
        {
            ["Aktionsname"] = aktionsname, ["EreignisId"] = ereignis.EreignisId.ToString(), ["MandantId"] = "-1", ["GruppeId"] = gruppeId.ToString(),
            ["ExecutionPeriodInMin"] = "60", ["WarningPeriodInMin"] = "0", ["WindowOfDayStart"] = start, ["WindowOfDayEnd"] = ende, ["DaysOfWeek"] = tage,
            ["Aktiv"] = "true", ["NextExecution"] = (naechste ?? DateTime.Now).ToString("yyyy-MM-ddTHH:mm"), ["Emails"] = "monitor@musterfirma.de"
        };
        // Parameter fields are sent only when the event has a parameter; the value falls back to
        // its default, then to an empty string.
        if (parameter != null)
        {
            form["parameterId"] = parameter.EreignisparameterId.ToString();
            form["parameterWert"] = parameterWert ?? parameter.Parameterdefault ?? "";
        }
        var answer = await Client.PostAsync("/Monitoring/Create", new FormUrlEncodedContent(form));
        // The reply is HTML-decoded so callers can match its text directly.
        return WebUtility.HtmlDecode(await answer.Content.ReadAsStringAsync());
    }

    /// <summary>Waits until the monitoring service wrote a history row for the action and rescheduled it.</summary>
    public async Task<(Ereignisaktion Aktion, Ereignishistorie Historie)> WaitForRunAsync(string aktionsname, int sekunden = 60)
    {
        // Every 500 ms a new context reads the action and its newest history row untracked; it
        // returns once a row exists and InExecution is false, so a run still in progress is not
        // returned.
        var until = DateTime.UtcNow.AddSeconds(sekunden);
        while (true)
        {
            await using var context = Db.NewContext();
            // SingleAsync throws at once if no action has this name, for example when Create
            // refused it.
            var aktion = await context.Ereignisaktion.AsNoTracking().SingleAsync(a => a.Aktionsname == aktionsname);
            var historie = await context.Ereignishistorie.AsNoTracking().Where(h => h.EreignisaktionId == aktion.EreignisaktionId).OrderByDescending(h => h.Timestamp).FirstOrDefaultAsync();
            if (historie != null && !aktion.InExecution) return (aktion, historie);
            // Past the deadline the exception carries the program's output.
            if (DateTime.UtcNow > until) throw new TimeoutException($"{aktionsname} lief nicht:\n{Program.Output}");
            await Task.Delay(500);
        }
    }

    /// <summary>
    /// Null checks cover a StartAsync that failed before Program or Db were set; the program stops
    /// before its database and the stub last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (Program != null) await Program.DisposeAsync();
        if (Db != null) await Db.DisposeAsync();
        await Smtp.DisposeAsync();
        try { _stub.Kill(true); } catch { }
        _stub.Dispose();
    }
}
