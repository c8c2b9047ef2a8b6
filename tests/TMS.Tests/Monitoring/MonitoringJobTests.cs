/*
 * Exercises the program's Monitoring pages, its background event service and its token API end to
 * end. Each test creates event actions through S.CreateAsync, lets the service run them with
 * S.WaitForRunAsync or by polling, and then checks the rows the program wrote by opening a fresh
 * context from S.Db. All tests share one database and one running service. Tests that change
 * shared state put it back before they finish: one removes a right and grants it again, another
 * stops the event process and starts it again.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Monitoring;

/// <summary>
/// xUnit creates this once for the test class. It awaits InitializeAsync before the first test and
/// DisposeAsync after the last, so S is unset only until InitializeAsync has run.
/// </summary>
public sealed class MonitoringFixture : IAsyncLifetime
{
    public MonitoringStandIn S { get; private set; } = null!;
    public async Task InitializeAsync() => S = await MonitoringStandIn.StartAsync();
    public async Task DisposeAsync() => await S.DisposeAsync();
}

/// <summary>
/// The monitoring jobs against the started program, the card terminal stand-in and the local SMTP
/// server; one program for the class, each test with action names of its own.
/// </summary>
public class MonitoringJobTests(MonitoringFixture fixture) : IClassFixture<MonitoringFixture>
{
    /// <summary>
    /// Both properties read through the fixture on every access, so all tests talk to the same
    /// started program and client.
    /// </summary>
    private MonitoringStandIn S => fixture.S;
    private HttpClient Client => S.Client;

    /// <summary>
    /// The body is parsed without looking at the status code. A response that is not JSON, such as
    /// an error page, makes JsonDocument.Parse throw, and the test fails there.
    /// </summary>
    private static async Task<JsonElement> JsonAsync(HttpResponseMessage r) => JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement;
    /// <summary>
    /// Builds an application/x-www-form-urlencoded body from name/value pairs in the order given,
    /// the way the views post their forms.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string, string)[] felder) => new(felder.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));

    /// <summary>
    /// Walks one action through the controller: create, duplicate name, description, schedule
    /// preview, group lookup, edit, update, deactivate, run now, delete, then the licence
    /// redirects.
    /// </summary>
    [Fact]
    public async Task EreignisaktionAnlegenBearbeitenUndSteuern()
    {
        // The page is HTML-decoded so that encoded characters in it compare equal to the plain
        // strings below.
        var seite = WebUtility.HtmlDecode(await Client.GetStringAsync("/Monitoring/Create"));
        Assert.Contains("CardTerminalIsNotPaired", seite);
        Assert.Contains("KT-Gut", seite);

        // A next execution one day ahead keeps the action from being due while this test edits it.
        // Only the second create with the same name is refused, which shows the first was stored.
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Job1", "CardTerminalIsNotPaired", S.GutId, naechste: DateTime.Now.AddDays(1)));
        Assert.Contains("ist bereits vergeben", await S.CreateAsync("Job1", "CardTerminalIsNotPaired", S.GutId, naechste: DateTime.Now.AddDays(1)));
        // The new connector password is checked against the rule of the event's parameter.
        Assert.Contains("mindestens 12 Zeichen", await S.CreateAsync("Job1PW", "ChangeKonnektorPassword", S.GutId, "kurz", naechste: DateTime.Now.AddDays(1)));

        // This context is opened only after the creates, so it sees the rows the program wrote,
        // with the linked event loaded through Include.
        await using var context = S.Db.NewContext();
        var aktion = await context.Ereignisaktion.Include(a => a.Ereignis).SingleAsync(a => a.Aktionsname == "Job1");
        var id = aktion.EreignisaktionId;

        // The description endpoint is asked for the action's event and must return that event's
        // stored Beschreibung.
        var beschreibung = await JsonAsync(await Client.GetAsync($"/Monitoring/GetDescription?id={aktion.EreignisId}&ereignisaktionId={id}"));
        Assert.Equal(aktion.Ereignis!.Beschreibung, beschreibung.GetProperty("description").GetString());

        // Asks for the next run inside an 08:00–17:00 window with all seven days enabled. The
        // returned time of day must lie inside that window, so 07:30 or 17:30 would fail.
        var naechste = await JsonAsync(await Client.PostAsync("/Monitoring/GetNextExecution", Form(("WindowOfDayStart", "08:00"), ("WindowOfDayEnd", "17:00"), ("DaysOfWeek", "1111111"))));
        var zeit = TimeSpan.Parse(naechste.GetProperty("nextExecutionZeitBis").GetString()!);
        Assert.InRange(zeit, TimeSpan.FromHours(8), TimeSpan.FromHours(17));

        // refId is the id of the terminal-group link row, not of the group; the JSON answer must
        // name the group S.GutId.
        var gruppe = await JsonAsync(await Client.GetAsync($"/Monitoring/GetKartenterminalGruppe?refId={(await context.KartenterminalGruppe.FirstAsync(g => g.GruppeId == S.GutId)).KartenterminalGruppeId}"));
        Assert.Equal(S.GutId, gruppe.GetProperty("GruppeId").GetInt32());
        Assert.Contains("Musterfirma", (await JsonAsync(await Client.GetAsync("/Monitoring/ActualizeMandantList?Mandant=Musterfirma"))).GetProperty("selectlist").GetString());

        var edit = await JsonAsync(await Client.GetAsync($"/Monitoring/Edit?id={id}"));
        Assert.Contains("value='Job1'", edit.GetProperty("Content").GetString());
        // The update sets the period to 15 minutes, which is checked below through a fresh
        // context. NextExecution uses the yyyy-MM-ddTHH:mm form of a datetime-local field.
        var update = await JsonAsync(await Client.PostAsync("/Monitoring/Update", Form(("EreignisaktionId", id.ToString()), ("EreignisId", aktion.EreignisId.ToString()), ("MandantId", "-1"), ("GruppeId", S.GutId.ToString()),
            ("Aktionsname", "Job1"), ("ExecutionPeriodInMin", "15"), ("WarningPeriodInMin", "0"), ("NextExecution", DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm")),
            ("WindowOfDayStart", "00:00"), ("WindowOfDayEnd", "23:59"), ("Emails", "monitor@musterfirma.de"), ("DaysOfWeek", "1111111"), ("Aktiv", "true"))));
        Assert.Contains("erfolgreich aktualisiert", update.GetProperty("message").GetString());

        // chckd=false switches the action off; Aktiv is asserted false further down.
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync($"/Monitoring/ToggleActivation?id={id}&chckd=false")).StatusCode);
        // The button text goes in percent-encoded as UTF-8. The returned HTML must contain the row
        // carrying this action's data-id.
        var jetzt = await Client.GetStringAsync($"/Monitoring/SetNextExecution?id={id}&btn=Jetzt%20ausf%C3%BChren");
        Assert.Contains("data-id=\"" + id + "\"", jetzt);
        // A new context is needed here. The earlier one still tracks the loaded aktion, and EF
        // Core would hand back that tracked instance with its old values instead of the updated
        // row.
        await using (var nachher = S.Db.NewContext())
        {
            var a = await nachher.Ereignisaktion.SingleAsync(x => x.EreignisaktionId == id);
            // 15 is the period from the update, Aktiv is false from the toggle, and ForceExecution
            // comes from the run-now button.
            Assert.Equal(15, a.ExecutionPeriodInMin);
            Assert.False(a.Aktiv);
            Assert.True(a.ForceExecution);
        }

        // DeleteForm takes a JSON array of action ids, here holding just one.
        var geloescht = await JsonAsync(await Client.PostAsync("/Monitoring/DeleteForm", new StringContent($"[{id}]", Encoding.UTF8, "application/json")));
        Assert.True(geloescht.GetProperty("success").GetBoolean());
        // A third context confirms the row is gone from the database itself.
        await using (var danach = S.Db.NewContext()) Assert.False(await danach.Ereignisaktion.AnyAsync(x => x.EreignisaktionId == id));

        // Without a Monitoring licence the overview, the summary report and the chart lead home.
        foreach (var seiteOhneLizenz in new[] { "/Monitoring/Index", "/Monitoring/GesamtBericht", "/Monitoring/Chart" })
        {
            // The assertion needs the client not to follow redirects; if it did, the status seen
            // would be that of the home page.
            var r = await Client.GetAsync(seiteOhneLizenz);
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            Assert.Equal("/", r.Headers.Location!.OriginalString);
        }
    }

    /// <summary>A role holding the other Monitoring rights but not Delete leaves the action in place.</summary>
    [Fact]
    public async Task OhneLoeschrechtBleibtDieEreignisaktion()
    {
        // The action is scheduled a day ahead so the service does not run it during the test.
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("OhneRecht", "GetCardTerminalHistory", S.GutId, naechste: DateTime.Now.AddDays(1)));
        await using var context = S.Db.NewContext();
        var id = (await context.Ereignisaktion.SingleAsync(a => a.Aktionsname == "OhneRecht")).EreignisaktionId;
        // The Delete right for Monitoring is taken from the Administrator role directly in the
        // database. ExecuteDeleteAsync issues the delete without the change tracker.
        var rolle = await context.Rolle.SingleAsync(r => r.Rollenname == "Administrator");
        var loeschen = await context.Berechtigung.SingleAsync(b => b.Funktionsname == "Monitoring" && b.Funktion == "Delete");
        await context.RollenBerechtigung.Where(r => r.RolleId == rolle.RolleId && r.BerechtigungId == loeschen.BerechtigungId).ExecuteDeleteAsync();
        // finally grants the Monitoring rights again even if an assertion fails, so later tests in
        // the shared database keep them.
        try
        {
            var antwort = await JsonAsync(await Client.PostAsync("/Monitoring/DeleteForm", new StringContent($"[{id}]", Encoding.UTF8, "application/json")));
            // The request is refused with success false, and the row is still there.
            Assert.False(antwort.GetProperty("success").GetBoolean());
            Assert.True(await context.Ereignisaktion.AnyAsync(x => x.EreignisaktionId == id));
        }
        finally { await S.Db.GrantAsync("Monitoring"); }
    }

    /// <summary>
    /// Each card terminal event once on the group served by the stand-in and once on the group
    /// whose terminal answers nowhere; the service runs them, writes history and summary report,
    /// reschedules by the period and mails.
    /// </summary>
    [Theory]
    [InlineData("CardTerminalIsNotPaired", "OK", "NOK")]
    [InlineData("ExpiryDategSMCKT", "OK", "NOK")]
    [InlineData("GetSlotsInfo", "OK", "NOK")]
    [InlineData("GetOperatingStatistics", "OK", "NOK")]
    [InlineData("GetKonnektorConnectivityStatus", "NOK", "NOK")]
    [InlineData("SMCBNotVerified", "NOK", "OK")]
    [InlineData("BatteryStatus", "NOK", "NOK")]
    [InlineData("CardTerminalNotReachable", "OK", "OK")]
    [InlineData("GetCardTerminalHistory", "OK", "OK")]
    [InlineData("CardterminalsShutdownTracking", "OK", "OK")]
    public async Task KartenterminalEreignisLaeuftGegenDenStandIn(string ereignis, string gut, string schlecht)
    {
        // Taken before the create, this moment gives the lower bound for the rescheduled time
        // asserted below.
        var vorher = DateTime.Now;
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("G-" + ereignis, ereignis, S.GutId));
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("S-" + ereignis, ereignis, S.SchlechtId));

        // WaitForRunAsync yields the action as stored after the run, together with the history row
        // of that run.
        var (aktion, historie) = await S.WaitForRunAsync("G-" + ereignis);
        Assert.Equal(gut, historie.Fehlerstatus);
        Assert.Equal(schlecht, (await S.WaitForRunAsync("S-" + ereignis)).Historie.Fehlerstatus);
        // The stored result JSON carries the action name under Event.Actionname, so the history
        // row belongs to this action and not to its S- twin.
        Assert.Equal("G-" + ereignis, JsonDocument.Parse(historie.EreignisergebnisInJson!).RootElement.GetProperty("Event").GetProperty("Actionname").GetString());
        // Accepts a next run about one hour after creation. For example, created at 10:00:00 and
        // checked at 10:00:05 gives an allowed range from 10:59:00 to 11:01:05.
        Assert.InRange(aktion.NextExecution, vorher.AddMinutes(59), DateTime.Now.AddMinutes(61));

        await using var context = S.Db.NewContext();
        var bericht = await context.Ereignisgesamtbericht.SingleAsync(b => b.EreignisaktionRefId == aktion.EreignisaktionId);
        Assert.Equal(1, bericht.AnzahlAktionen);
        // The summary report counts one run. Its NOK counter is 1 only for events whose good-group
        // result is NOK.
        Assert.Equal(gut == "NOK" ? 1 : 0, bericht.AnzahlAktionenNOK);
        // For a NOK result, the test waits for a mail containing the action and event names joined
        // by an underscore, such as G-BatteryStatus_BatteryStatus.
        if (gut == "NOK") await S.Smtp.WaitForAsync($"G-{ereignis}_{ereignis}");
    }

    /// <summary>A terminal that answers no ping twice in a row has an availability of 0, not below.</summary>
    [Fact]
    public async Task NichtErreichbarZweimalOhneNegativeVerfuegbarkeit()
    {
        int gruppeId;
        // The first save assigns the generated ids of terminal and group, which the link row added
        // next needs.
        await using (var context = S.Db.NewContext())
        {
            var kt = new Kartenterminal { MandantId = -1, IpAdresse = "192.0.2.200", MacAdresse = "00:1B:B5:00:00:07", SICCTName = "ORS1-0007", Hersteller = MACAddress.getProviderCherry(),
                Benutzer = "admin", Passwort = "12345678", ActiveInterface = "ethernet", SerialNumber = "", Version = "", ErreichbarkeitStartzeit = DateTime.Now };
            var gruppe = new Gruppe { Gruppenname = "KT-Fern", Gruppentyp = "Kartenterminal", Beschreibung = "" };
            context.AddRange(kt, gruppe);
            await context.SaveChangesAsync();
            context.KartenterminalGruppe.Add(new KartenterminalGruppe { GruppeId = gruppe.GruppeId, KartenterminalId = kt.KartenterminalId });
            await context.SaveChangesAsync();
            gruppeId = gruppe.GruppeId;
        }
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Fern", "CardTerminalNotReachable", gruppeId));
        await S.WaitForRunAsync("Fern");
        // Setting NextExecution to now makes the action due again, forcing the second run the test
        // looks at.
        await using (var context = S.Db.NewContext())
            await context.Ereignisaktion.Where(a => a.Aktionsname == "Fern").ExecuteUpdateAsync(a => a.SetProperty(x => x.NextExecution, DateTime.Now));
        // Polls every 500 ms for up to 30 seconds until two history rows exist.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            await using var context = S.Db.NewContext();
            var historie = await context.Ereignishistorie.Where(h => h.Ereignisaktion!.Aktionsname == "Fern").OrderBy(h => h.Timestamp).ToListAsync();
            if (historie.Count == 2)
            {
                // Takes the first terminal in the result of the later run, because the list is
                // sorted by Timestamp.
                var terminal = JsonDocument.Parse(historie[1].EreignisergebnisInJson!).RootElement.GetProperty("EventResult")[0];
                Assert.Equal(0, terminal.GetProperty("Verbindungsstatus").GetProperty("availability").GetInt32());
                break;
            }
            Assert.True(DateTime.UtcNow < until, "kein zweiter Lauf");
            await Task.Delay(500);
        }
    }

    /// <summary>A terminal unreachable for 20 days is reported against the 14-day threshold; one back online is not.</summary>
    [Fact]
    public async Task LangeAbgeschaltetesKartenterminalWirdGemeldet()
    {
        int gruppeId;
        await using (var context = S.Db.NewContext())
        {
            var subnet = new Subnet { CIDR = "192.0.2.208/29", OwnIpAddress = "127.0.0.1", MandantId = -1, StandardAdminPin = "12345678", Active = false };
            context.Subnet.Add(subnet);
            await context.SaveChangesAsync();
            // aus last came online 30 days ago and went offline 20 days ago, so it has been off
            // for 20 days. wieder came online one day ago, after its FirstNotOnline, so it counts
            // as back online.
            var aus = new Boarding { SubnetId = subnet.SubnetId, IpAdresse = "192.0.2.210", MacAdresse = "00:1B:B5:00:00:10", SICCTName = "ORS1-0010", FirstOnline = DateTime.Now.AddDays(-30), FirstNotOnline = DateTime.Now.AddDays(-20) };
            var wieder = new Boarding { SubnetId = subnet.SubnetId, IpAdresse = "192.0.2.211", MacAdresse = "00:1B:B5:00:00:11", SICCTName = "ORS1-0011", FirstOnline = DateTime.Now.AddDays(-1), FirstNotOnline = DateTime.Now.AddDays(-20) };
            var gruppe = new Gruppe { Gruppenname = "KT-Aus", Gruppentyp = "Kartenterminal", Beschreibung = "" };
            context.AddRange(aus, wieder, gruppe);
            await context.SaveChangesAsync();
            // Each terminal is saved on its own to get its generated id. The link rows collect in
            // the context and are written by the final save.
            foreach (var b in new[] { aus, wieder })
            {
                var kt = new Kartenterminal { BoardingId = b.BoardingId, MandantId = -1, IpAdresse = b.IpAdresse!, MacAdresse = b.MacAdresse!, SICCTName = b.SICCTName!, Hersteller = MACAddress.getProviderCherry(),
                    Benutzer = "admin", Passwort = "12345678", ActiveInterface = "ethernet", SerialNumber = "", Version = "", ErreichbarkeitStartzeit = DateTime.Now };
                context.Kartenterminal.Add(kt);
                await context.SaveChangesAsync();
                context.KartenterminalGruppe.Add(new KartenterminalGruppe { GruppeId = gruppe.GruppeId, KartenterminalId = kt.KartenterminalId });
            }
            await context.SaveChangesAsync();
            gruppeId = gruppe.GruppeId;
        }
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Aus", "CardterminalsShutdownTracking", gruppeId));
        var historie = (await S.WaitForRunAsync("Aus")).Historie;
        Assert.Equal("NOK", historie.Fehlerstatus);
        Assert.Contains("ORS1-0010", historie.EreignisergebnisInJson);
        Assert.DoesNotContain("ORS1-0011", historie.EreignisergebnisInJson);
    }

    /// <summary>A window across midnight (00:01-00:00) keeps the period instead of moving the next run to the next day's start.</summary>
    [Fact]
    public async Task FensterUeberMitternachtBehaeltDiePeriode()
    {
        var vorher = DateTime.Now;
        // The window starts at 00:01 and ends at 00:00, so its end is earlier in the day than its
        // start.
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Nacht", "GetCardTerminalHistory", S.GutId, start: "00:01", ende: "00:00"));
        var (aktion, _) = await S.WaitForRunAsync("Nacht");
        // Same one-hour range as in the theory: the run is rescheduled by its period, not moved to
        // 00:01 of the next day.
        Assert.InRange(aktion.NextExecution, vorher.AddMinutes(59), DateTime.Now.AddMinutes(61));
    }

    /// <summary>
    /// Checks two cases where the service must not run a due action: its weekday is switched off,
    /// and the event process is stopped.
    /// </summary>
    [Fact]
    public async Task DienstHaeltAmTagAusserhalbDesFenstersUndNachStopp()
    {
        // Today is switched off in the weekday mask: the due action is not run but moved on.
        var tage = new StringBuilder("1111111");
        // The mask starts with Monday. DayOfWeek counts Sunday as 0, so (d + 6) % 7 turns Monday
        // into 0 and Sunday into 6; Wednesday (3) becomes index 2.
        tage[((int)DateTime.Now.DayOfWeek + 6) % 7] = '0';
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Fenster", "CardTerminalIsNotPaired", S.GutId, tage: tage.ToString()));
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            await using var context = S.Db.NewContext();
            var a = await context.Ereignisaktion.SingleAsync(x => x.Aktionsname == "Fenster");
            // The action counts as moved once its next execution falls on a later date than today.
            if (a.NextExecution.Date > DateTime.Today)
            {
                // Moving the action on must not have run it. The new date must fall on a weekday
                // the mask enables.
                Assert.False(await context.Ereignishistorie.AnyAsync(h => h.EreignisaktionId == a.EreignisaktionId));
                Assert.NotEqual('0', tage[((int)a.NextExecution.DayOfWeek + 6) % 7]);
                break;
            }
            Assert.True(DateTime.UtcNow < until, "nicht verschoben");
            await Task.Delay(500);
        }

        // The process switched to Stopping stops; a due action waits until it is started again.
        var aus = await JsonAsync(await Client.GetAsync("/Monitoring/SwitchEventProcess"));
        Assert.Contains("Stopping", aus.GetProperty("status").GetString());
        until = DateTime.UtcNow.AddSeconds(20);
        while (!(await JsonAsync(await Client.GetAsync("/Monitoring/GetEventProcessStatus"))).GetProperty("status").GetString()!.EndsWith("Stopped"))
        {
            Assert.True(DateTime.UtcNow < until, "nicht gestoppt");
            await Task.Delay(300);
        }
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("NachStopp", "GetCardTerminalHistory", S.GutId));
        // An action created while stopped must still have no history after three seconds.
        await Task.Delay(3000);
        await using (var context = S.Db.NewContext())
            Assert.False(await context.Ereignishistorie.AnyAsync(h => h.Ereignisaktion!.Aktionsname == "NachStopp"));
        // The second switch call reports Starting, and the waiting action then runs with OK.
        Assert.Contains("Starting", (await JsonAsync(await Client.GetAsync("/Monitoring/SwitchEventProcess"))).GetProperty("status").GetString());
        Assert.Equal("OK", (await S.WaitForRunAsync("NachStopp")).Historie.Fehlerstatus);
    }

    [Fact]
    public async Task BerichteAlsSeiteHtmlPdfJsonUndCsv()
    {
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Bericht", "GetSlotsInfo", S.GutId));
        var (aktion, _) = await S.WaitForRunAsync("Bericht");
        var id = aktion.EreignisaktionId;
        // The range runs from yesterday 00:00 to tomorrow 23:59, so it includes the run that just
        // happened.
        var zeitraum = $"DatumVon={DateTime.Today.AddDays(-1):yyyy-MM-dd}&ZeitVon=00:00&DatumBis={DateTime.Today.AddDays(1):yyyy-MM-dd}&ZeitBis=23:59";

        var seite = WebUtility.HtmlDecode(await Client.GetStringAsync($"/Monitoring/Bericht?id={id}&{zeitraum}"));
        Assert.Contains("ORS1-0001", seite);
        Assert.Contains("Karte gesteckt", seite);
        // Takes the report model that the page assigns to the script variable bericht and posts it
        // back to the export endpoints. Because . in the regex stops at a line break, the model
        // must sit on one line.
        var modell = System.Text.RegularExpressions.Regex.Match(seite, "var bericht = (.*);").Groups[1].Value;

        var pdf = await Client.PostAsync("/Monitoring/ExportBericht", new StringContent(modell, Encoding.UTF8, "application/json"));
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        var bytes = await pdf.Content.ReadAsByteArrayAsync();
        // A PDF begins with %PDF. The font name has to appear somewhere in the raw bytes.
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        Assert.Contains("Manrope", Encoding.ASCII.GetString(bytes));
        var json = await Client.PostAsync("/Monitoring/ExportJson", new StringContent(modell, Encoding.UTF8, "application/json"));
        Assert.Contains("GetSlotsInfo", await json.Content.ReadAsStringAsync());

        Assert.Contains("ORS1-0001", await Client.GetStringAsync($"/Monitoring/ReportDownload?id={id}&ZeitVon={DateTime.Today.AddDays(-1):yyyy-MM-dd}&ZeitBis={DateTime.Today.AddDays(1):yyyy-MM-dd}"));
        // A window that ends yesterday holds none of today's entries.
        Assert.Equal(HttpStatusCode.Redirect, (await Client.GetAsync($"/Monitoring/ReportDownload?id={id}&ZeitVon={DateTime.Today.AddDays(-7):yyyy-MM-dd}&ZeitBis={DateTime.Today.AddDays(-1):yyyy-MM-dd}")).StatusCode);
        // The single-report download and the details and event list views must show the action or
        // its terminal.
        Assert.Contains("ORS1-0001", await Client.GetStringAsync($"/Monitoring/SingleReportDownload?id={id}"));
        Assert.Contains("Bericht", (await JsonAsync(await Client.GetAsync($"/Monitoring/Details?id={id}"))).GetProperty("content").GetString());
        Assert.Contains("GetSlotsInfo", (await JsonAsync(await Client.GetAsync("/Monitoring/ShowAlleEreignisse"))).GetProperty("content").GetString());

        // Filtering the summary report answers with a redirect. The CSV export after it uses ';'
        // between action name, event, client and group.
        Assert.Equal(HttpStatusCode.Redirect, (await Client.PostAsync("/Monitoring/FilterGesamtBericht", Form(("Ereignis", "GetSlotsInfo")))).StatusCode);
        var csv = await Client.GetStringAsync("/Monitoring/ExportGesamtBericht?CheckedItem=Bericht");
        Assert.Contains("Bericht;GetSlotsInfo;Musterfirma;KT-Gut;", csv);

        // ResetHistory reports success in JSON. The response of ResetGesamtbericht is not checked;
        // only the database rows below are.
        Assert.True((await JsonAsync(await Client.PostAsync("/Monitoring/ResetHistory", Form(("ereignisid", id.ToString()))))).GetProperty("success").GetBoolean());
        await Client.PostAsync("/Monitoring/ResetGesamtbericht", Form(("markierteEreignisaktionen", id.ToString())));
        await using var context = S.Db.NewContext();
        Assert.False(await context.Ereignishistorie.AnyAsync(h => h.EreignisaktionId == id));
        Assert.False(await context.Ereignisgesamtbericht.AnyAsync(b => b.EreignisaktionRefId == id));
        // With no history left in the range the report leads back to the overview.
        Assert.Equal(HttpStatusCode.Redirect, (await Client.GetAsync($"/Monitoring/Bericht?id={id}&{zeitraum}")).StatusCode);
    }

    [Fact]
    public async Task EreignisaktionenExportierenPruefenUndImportieren()
    {
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Export", "GetCardTerminalHistory", S.GutId, naechste: DateTime.Now.AddDays(1)));
        // The two addresses are joined with Environment.NewLine, so the line break has to survive
        // both export and import.
        var adressen = "ops@example.com" + Environment.NewLine + "leitung@example.com";
        await using (var context = S.Db.NewContext())
            await context.Ereignisaktion.Where(a => a.Aktionsname == "Export").ExecuteUpdateAsync(a => a.SetProperty(x => x.Emails, adressen));
        var csv = await Client.GetStringAsync("/Monitoring/ExportEreignisse?CheckedItem=Export");
        // Row 0 is the header and row 1 the exported action. Trim removes a trailing \r if the
        // lines end in CRLF.
        var zeile = csv.Split('\n')[1].Trim();
        Assert.StartsWith("Export;GetCardTerminalHistory;Musterfirma;KT-Gut;", zeile);

        // Uploads text as a multipart file in the form field "file" with a text/csv content type,
        // then returns the JSON answer of CheckFile.
        async Task<JsonElement> PruefenAsync(string inhalt)
        {
            var datei = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(inhalt)), "file", "export.csv" } };
            datei.First().Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            return await JsonAsync(await Client.PostAsync("/Monitoring/CheckFile", datei));
        }
        // The unchanged export is refused because its action name exists already.
        Assert.Contains("Ereignisaktion Export existiert bereits", (await PruefenAsync(csv)).GetProperty("errormessage").GetString());

        // The preview row is sent as the view's import button sends it: each cell's text, the <br>
        // between the e-mail addresses kept.
        var vorschau = (await PruefenAsync("Import" + zeile[zeile.IndexOf(';')..])).GetProperty("fcontent").GetString()!;
        // Each td's inner text is HTML-decoded and trimmed, then the cells are joined with ';'
        // into the Data field.
        var zellen = System.Text.RegularExpressions.Regex.Matches(vorschau, "<td[^>]*>(.*?)</td>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value).Trim());
        var neu = await JsonAsync(await Client.PostAsync("/Monitoring/getDataNew", Form(("Data", string.Join(";", zellen)))));
        // The import passes if errormessage is missing or is not a string, for example null.
        Assert.False(neu.TryGetProperty("errormessage", out var fehler) && fehler.ValueKind == JsonValueKind.String);
        await using var nachher = S.Db.NewContext();
        var importiert = await nachher.Ereignisaktion.Include(a => a.Gruppe).SingleAsync(a => a.Aktionsname == "Import");
        Assert.Equal("KT-Gut", importiert.Gruppe!.Gruppenname);
        Assert.Equal(adressen, importiert.Emails);
    }

    [Fact]
    public async Task TmsApiMitTokenOhneUndMitFalschemToken()
    {
        Assert.Contains("erfolgreich erstellt", await S.CreateAsync("Api", "GetCardTerminalHistory", S.GutId));
        await S.WaitForRunAsync("Api");
        // A separate client that starts with no Authorization header, so the API's token checks
        // apply from scratch.
        using var api = new HttpClient { BaseAddress = S.Program.BaseAddress };

        // With no header the API answers with the token-not-found code; a made-up bearer token
        // gets the invalid-token code.
        Assert.Equal(TMSError.AuthorizationTokenNichtGefunden, (await JsonAsync(await api.GetAsync("/api/Event?Eventname=Api"))).GetProperty("Error").GetProperty("Errorcode").GetInt32());
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "kein.gueltiges.token");
        Assert.Equal(TMSError.APIAuthorizationTokenIstUngueltig, (await JsonAsync(await api.GetAsync("/api/Event?Eventname=Api"))).GetProperty("Error").GetProperty("Errorcode").GetInt32());

        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("Admin:" + MonitoringStandIn.Passwort)));
        var token = (await JsonAsync(await api.GetAsync("/api/GetAuthToken"))).GetProperty("Token").GetString();
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

        var ereignis = await JsonAsync(await api.GetAsync("/api/Event?Eventname=Api"));
        Assert.Equal("OK", ereignis.GetProperty("Event").GetProperty("Event").GetProperty("Status").GetString());
        Assert.Contains("ORS1-0001", await api.GetStringAsync("/api/Report?Eventname=Api"));
        // An unknown event name returns the no-result code, while the POST with Aktivieren=true
        // answers that the action will run shortly.
        Assert.Equal(TMSError.APIKeinErgebnisGefunden, (await JsonAsync(await api.GetAsync("/api/Event?Eventname=Unbekannt"))).GetProperty("Error").GetProperty("Errorcode").GetInt32());
        Assert.Contains("in Kürze ausgeführt", (await JsonAsync(await api.PostAsync("/api/Event?Eventname=Api&Aktivieren=true", null))).GetProperty("Result").GetString());
        Assert.Equal(JsonValueKind.Array, (await JsonAsync(await api.GetAsync("/api/WireGuardSubnets"))).GetProperty("WireGuard").GetProperty("Subnets").ValueKind);
        Assert.Equal(JsonValueKind.Array, (await JsonAsync(await api.GetAsync("/api/WireGuardInterfaces"))).GetProperty("WireGuard").GetProperty("Interfaces").ValueKind);
        // For this subnet with Count=1, the API reports that no free WireGuard configuration
        // exists.
        Assert.Equal(TMSError.APIKeineFreieWireGuardKonfiguration, (await JsonAsync(await api.GetAsync("/api/WireGuardConfig?Subnet=10.0.0.0/24&Count=1"))).GetProperty("Error").GetProperty("Errorcode").GetInt32());

        // The generated Swagger document must list each API path as a quoted key.
        var swagger = await api.GetStringAsync("/swagger/v1/swagger.json");
        foreach (var pfad in new[] { "/api/GetAuthToken", "/api/Event", "/api/Report", "/api/WireGuardConfig", "/api/WireGuardSubnets", "/api/WireGuardInterfaces" })
            Assert.Contains($"\"{pfad}\"", swagger);

        // Wrong passwords are refused and, after three for the user, throttled with 429.
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("Admin:Falsch1Passwort")));
        var codes = new List<HttpStatusCode>();
        // Four attempts with the wrong password. The first still gets status 200 and the fourth is
        // throttled with 429.
        for (int i = 0; i < 4; i++) codes.Add((await api.GetAsync("/api/GetAuthToken")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, codes[0]);
        Assert.Equal(HttpStatusCode.TooManyRequests, codes[3]);
    }
}
