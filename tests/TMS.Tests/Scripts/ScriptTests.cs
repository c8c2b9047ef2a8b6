/*
 * Tests script execution end to end and checks the reports it leaves. Bricks are built from JSON
 * snippets and run by ConfigurationExecution.ExecScripts against the terminals that ScriptStandIn
 * provides. Each terminal's KonfigurationReport row is read back as a list of BrickReport, and the
 * tests look up single responses by field name. The other tests go through TmsProgram over HTTP.
 * They save a script, let the background scheduler run it, and use the report, export and delete
 * pages. They also check that a due script is released again (InExecution false) when its owner is
 * missing or its stored bricks don't parse.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Scripts;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests never run in parallel
/// with each other.
/// </summary>
[Collection("Skript-Kartenterminals")]
public class ScriptTests
{
    /// <summary>
    /// Builds a Brick whose description repeats its id and whose content is the JSON snippet
    /// deserialized into a ScriptRequest; a snippet that doesn't fit ScriptRequest throws here,
    /// before any terminal is asked.
    /// </summary>
    private static Brick B(int order, string id, string content) =>
        new() { brickOrder = order, brickId = id, brickDescription = id, brickContent = JsonSerializer.Deserialize<ScriptRequest>(content) };

    /// <summary>
    /// Returns the value of the first response whose Field matches, or null when the brick has no
    /// such response, so a missing field fails the assertion instead of throwing.
    /// </summary>
    private static string Value(BrickReport brick, string field) => brick.brickContent.Responses.FirstOrDefault(r => r.Field == field)?.Value;

    /// <summary>
    /// Order matters: GetDeviceInformation comes last so its read shows what SetIdle and
    /// SetKioskMode changed. The assertions pick bricks by index, with index 2 being
    /// SetDisplaySettings and index 3 the final read.
    /// </summary>
    private static readonly (string id, string content)[] Script =
    {
        ("SetIdle", "{\"SetIdle\":{\"deviceName\":\"-\",\"idleScreenMessage\":\"Praxis Dr. Test\"}}"),
        ("SetKioskMode", "{\"SetKioskMode\":{\"kioskMode\":true}}"),
        ("SetDisplaySettings", "{\"SetDisplaySettings\":{\"timeout\":120,\"brightness\":150,\"touchSound\":\"on\"}}"),
        ("GetDeviceInformation", "{\"GetDeviceInformation\":true}")
    };

    /// <summary>
    /// ConfigurationExecution as the scheduler runs it: one slot per terminal, own context each.
    /// Each brick reaches the terminal, the changed settings show in the next read, the brick
    /// the Cherry terminal refuses (brightness 150) and the one Orga lacks are in the report.
    /// </summary>
    [Fact]
    public async Task ScriptOfSeveralBricksRunsOnEachTerminalAndIsReported()
    {
        // Disposed at the end of the test together with its database, after every context opened
        // below.
        await using var s = await ScriptStandIn.StartAsync();
        int konfigurationId;
        List<Kartenterminal> kts;
        await using (var context = s.Db.NewContext())
        {
            // ScriptRequest is only an empty list here because the bricks are handed to
            // ExecScripts directly; the row exists so its KonfigurationId can tie the reports to
            // it.
            var konfiguration = new Konfiguration { GruppeId = s.GruppeId, Benutzer = "Admin", Scriptname = "Test", ScriptRequest = "[]" };
            context.Konfiguration.Add(konfiguration);
            await context.SaveChangesAsync();
            konfigurationId = konfiguration.KonfigurationId;
            // Every terminal row in the fresh database, which the report count below expects to be
            // two.
            kts = await context.Kartenterminal.ToListAsync();
        }
        // The index is zero-based, so orders start at 1: SetIdle gets order 1 and
        // GetDeviceInformation gets order 4.
        var bricks = Script.Select((b, i) => B(i + 1, b.id, b.content)).ToList();
        var exec = new ConfigurationExecution(1, WebApplication.CreateBuilder().Environment);

        // Runs all terminals at once as the scheduler does; the test only continues once every
        // terminal's run has finished.
        await Task.WhenAll(kts.Select(async kt =>
        {
            // Each run holds semaphoreKT while it works, and the finally block releases it even if
            // ExecScripts throws, so a failing terminal doesn't keep the others waiting.
            await exec.semaphoreKT.WaitAsync();
            try
            {
                // Each concurrent run gets its own context because an EF Core DbContext must not
                // be used by two operations at the same time.
                await using var context = s.Db.NewContext();
                await exec.ExecScripts(context, bricks, kt, konfigurationId, "Admin");
            }
            finally { exec.semaphoreKT.Release(); }
        }));

        await using var db = s.Db.NewContext();
        var reports = await db.KonfigurationReport.Where(r => r.KonfigurationId == konfigurationId).ToListAsync();
        // One report row per terminal; a second row for the same terminal or a missing one both
        // fail here.
        Assert.Equal(2, reports.Count);
        var cherry = JsonSerializer.Deserialize<List<BrickReport>>(reports.Single(r => r.KartenterminalId == s.CherryId).ScriptResponse);
        // The report keeps the script's brick order, which is what lets the later assertions
        // address bricks by index.
        Assert.Equal(Script.Select(b => b.id), cherry.Select(b => b.brickId));
        Assert.Equal("OK", Value(cherry[0], "Ergebnis"));
        // For the CherryId terminal, the brightness value of 150 in SetDisplaySettings comes back
        // as a "Fehler" response rather than stopping the script, since brick 3 is still reported.
        Assert.Equal("Invalid input", Value(cherry[2], "Fehler"));
        Assert.Equal("Praxis Dr. Test", Value(cherry[3], "idleScreenMessage"));
        Assert.Equal("true", Value(cherry[3], "kioskMode"));
        var orga = JsonSerializer.Deserialize<List<BrickReport>>(reports.Single(r => r.KartenterminalId == s.OrgaId).ScriptResponse);
        // For the OrgaId terminal, the same brick yields a "Hinweis" instead of an error. Its read
        // reports the settings under different field names (gui_idleMessage,
        // gui_kioskModeEnabled).
        Assert.Contains("nicht unterstützt", Value(orga[2], "Hinweis"));
        Assert.Equal("Praxis Dr. Test", Value(orga[3], "gui_idleMessage"));
        Assert.Equal("true", Value(orga[3], "gui_kioskModeEnabled"));
    }

    /// <summary>
    /// From the program's start: editor seeded from a live terminal, script saved for the group,
    /// run by the scheduler on both terminals, shown, exported and deleted on the report page.
    /// </summary>
    [Fact]
    public async Task ScriptSavedForAGroupIsRunByTheSchedulerAndReported()
    {
        await using var s = await ScriptStandIn.StartAsync();
        // Written before TmsProgram starts so the program reads this interval from the database
        // when its scheduler begins.
        await using (var context = s.Db.NewContext()) await Parameters.SetParameter(context, "ConfigurationInterval", "1");
        await using var program = await TmsProgram.StartAsync(s.Db);
        // A successful login answers with a redirect; a failed one stays on the login page with
        // another status.
        Assert.Equal(HttpStatusCode.Redirect, (await program.LoginAsync("Admin", "Richtig1Passwort")).StatusCode);
        var client = program.Client;

        // Asking the editor for a terminal by name must seed it from that terminal. The page is
        // expected to propose a script name starting with "Skript-KT-Cherry-" and to hold a
        // SetKioskMode brick.
        var editor = await client.GetStringAsync("/Konfiguration/Index?Kartenterminalname=KT-Cherry");
        Assert.Contains("Skript-KT-Cherry-", editor);
        Assert.Contains("brickid=\"SetKioskMode\"", editor);

        // NextExecution lies a minute in the past, so the script is already due when saved. The
        // "s" format gives a sortable date and time without offset for the form binder.
        var form = new Dictionary<string, string> { ["Scriptname"] = "Praxis-Skript", ["Gruppenname"] = "Praxis", ["NextExecution"] = DateTime.Now.AddMinutes(-1).ToString("s") };
        // The keys follow the indexed Bricks[i].field pattern that ASP.NET Core model binding
        // turns into a list, one entry per Script element.
        for (var i = 0; i < Script.Length; i++)
        {
            form[$"Bricks[{i}].brickId"] = Script[i].id;
            form[$"Bricks[{i}].brickDescription"] = "Baustein " + Script[i].id;
            form[$"Bricks[{i}].brickContent"] = Script[i].content;
        }
        var saved = await client.PostAsync("/Konfiguration/SubmitScript", new FormUrlEncodedContent(form));
        Assert.Contains("\"success\":true", await saved.Content.ReadAsStringAsync());

        Konfiguration konfiguration = null;
        // Polls the database every 500 ms for up to 60 seconds until the scheduler has stamped
        // LastExecution; the delay runs as the loop's step, after each read.
        for (var until = DateTime.Now.AddSeconds(60); DateTime.Now < until && konfiguration?.LastExecution == null; await Task.Delay(500))
        {
            await using var context = s.Db.NewContext();
            konfiguration = await context.Konfiguration.SingleAsync(k => k.Scriptname == "Praxis-Skript");
        }
        // A finished run has to leave LastExecution set and InExecution cleared, and the test
        // expects NextExecution to be emptied rather than moved forward.
        Assert.NotNull(konfiguration.LastExecution);
        Assert.False(konfiguration.InExecution);
        Assert.Null(konfiguration.NextExecution);

        var page = await client.GetStringAsync("/KonfigurationReport/Index?Skriptname=Praxis-Skript");
        Assert.Contains("KT-Cherry", page);
        Assert.Contains("KT-Orga", page);
        // The report table's column header shows the brick description, with the brick id as its
        // title.
        Assert.Contains("title=\"SetIdle\">Baustein SetIdle</th>", page);
        Assert.Contains("Fehler: Invalid input", page);

        // The download name starts with the fixed prefix and the script name.
        var export = await client.GetAsync("/KonfigurationReport/Export?scriptname=Praxis-Skript");
        Assert.StartsWith("KonfigurationsReport-Praxis-Skript-", export.Content.Headers.ContentDisposition.FileName);
        // The export is UTF-16 text whose first character is a byte order mark. It is trimmed
        // before JSON parsing and must hold two entries, one per terminal.
        Assert.Equal(2, JsonSerializer.Deserialize<List<KonfigurationReportView>>(System.Text.Encoding.Unicode.GetString(await export.Content.ReadAsByteArrayAsync()).TrimStart('\uFEFF')).Count);

        // Deleting by script name must leave no report rows at all, since this script's reports
        // are the only ones in this database.
        await client.PostAsync("/KonfigurationReport/DeleteReport", new FormUrlEncodedContent(new Dictionary<string, string> { ["scriptname"] = "Praxis-Skript" }));
        await using var db = s.Db.NewContext();
        Assert.Equal(0, await db.KonfigurationReport.CountAsync());
    }

    /// <summary>
    /// A due script whose owner no longer exists is skipped and released, not left "in execution";
    /// a script saved for a group that does not exist is stored without a group.
    /// </summary>
    [Fact]
    public async Task ScriptOfAMissingUserIsNotLeftBlockedAndAnUnknownGroupIsStoredAsNone()
    {
        // A bare migrated database without terminals, so the scheduler has only the two scripts of
        // this test to deal with.
        await using var db = await TmsDatabase.CreateAsync();
        // Admin gets a known password and is marked active and past its first login, so LoginAsync
        // below succeeds without further steps.
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using (var context = db.NewContext())
        {
            await Parameters.SetParameter(context, "ConfigurationInterval", "1");
            var gruppe = new Gruppe { Gruppenname = "Praxis", Gruppentyp = "Kartenterminal" };
            context.Gruppe.Add(gruppe);
            await context.SaveChangesAsync();
            // "Niemand" is not a user in the migrated database, and the script is due a minute
            // ago, so the scheduler takes it up right after start.
            context.Konfiguration.Add(new Konfiguration { GruppeId = gruppe.GruppeId, Benutzer = "Niemand", Scriptname = "Verwaist", ScriptRequest = "[]", NextExecution = DateTime.Now.AddMinutes(-1) });
            await context.SaveChangesAsync();
        }
        await using var program = await TmsProgram.StartAsync(db);
        await program.LoginAsync("Admin", "Richtig1Passwort");

        // "Unbekannt" is not a group in this database; the save has to succeed anyway and store no
        // group.
        var saved = await program.Client.PostAsync("/Konfiguration/SubmitScript", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Scriptname"] = "Ohne", ["Gruppenname"] = "Unbekannt",
            ["Bricks[0].brickId"] = "MakeReboot", ["Bricks[0].brickDescription"] = "Reboot", ["Bricks[0].brickContent"] = "{\"MakeReboot\":true}"
        }));
        Assert.Contains("\"success\":true", await saved.Content.ReadAsStringAsync());

        // Waits up to 30 seconds, checking every 300 ms, for the scheduler's log line about the
        // missing user.
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until && !program.Output.Contains("Niemand wurde nicht gefunden"); ) await Task.Delay(300);
        // The log line may come before the scheduler writes InExecution back, so the test gives it
        // another half second before reading the row.
        await Task.Delay(500);
        await using var check = db.NewContext();
        Assert.False((await check.Konfiguration.SingleAsync(k => k.Scriptname == "Verwaist")).InExecution);
        Assert.Null((await check.Konfiguration.SingleAsync(k => k.Scriptname == "Ohne")).GruppeId);
    }

    /// <summary>
    /// A firmware file uploaded for a script is not served to anyone who asks for it, and the
    /// script's update brick still transfers it to the terminal.
    /// </summary>
    [Fact]
    public async Task AnUploadedUpdateFileIsNotServedAndReachesTheTerminal()
    {
        await using var s = await ScriptStandIn.StartAsync();
        await using var program = await TmsProgram.StartAsync(s.Db);
        await program.LoginAsync("Admin", "Richtig1Passwort");
        // A first line "version=3.2.0" followed by 70000 bytes that cycle through 0 to 255, since
        // the byte cast wraps: 70014 bytes in all.
        var image = System.Text.Encoding.ASCII.GetBytes("version=3.2.0\n").Concat(Enumerable.Range(0, 70000).Select(i => (byte)i)).ToArray();
        try
        {
            var file = new ByteArrayContent(image);
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            var upload = await program.Client.PostAsync("/Konfiguration/SetUpdateFile", new MultipartFormDataContent { { file, "file", "fw.bin" } });
            // The stored name gets the uploading user appended: fw.bin uploaded by Admin becomes
            // fw_Admin.bin.
            Assert.Contains("\"filename\":\"fw_Admin.bin\"", await upload.Content.ReadAsStringAsync());

            // A client without the login cookie of program.Client, standing for any caller of the
            // site.
            using var anyone = new HttpClient { BaseAddress = program.BaseAddress };
            // Any status other than 200 passes, whether a redirect, a 401 or a 404.
            Assert.NotEqual(HttpStatusCode.OK, (await anyone.GetAsync("/fw_Admin.bin")).StatusCode);

            await using var context = s.Db.NewContext();
            var konfiguration = new Konfiguration { GruppeId = s.GruppeId, Benutzer = "Admin", Scriptname = "Update", ScriptRequest = "[]" };
            context.Konfiguration.Add(konfiguration);
            await context.SaveChangesAsync();
            // The content root is the project directory, the same place the upload stored the file
            // (see the deletes in finally). The update brick therefore finds fw_Admin.bin there.
            var exec = new ConfigurationExecution(1, WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = TmsProgram.ProjectDirectory }).Environment);
            await exec.ExecScripts(context, new List<Brick> { B(1, "InitiateUpdate", "{\"InitiateUpdate\":{\"condition\":\"Alle Versionen\",\"updateFile\":\"fw_Admin.bin\"}}") },
                                   await context.Kartenterminal.SingleAsync(k => k.KartenterminalId == s.CherryId), konfiguration.KonfigurationId, "Admin");
            // ExecScripts has written exactly one report row, for the single terminal and single
            // brick run here.
            var report = JsonSerializer.Deserialize<List<BrickReport>>((await context.KonfigurationReport.SingleAsync()).ScriptResponse);
            Assert.Equal("fw_Admin.bin übertragen", Value(report[0], "Update"));
        }
        finally
        {
            // Both possible places are cleared whether the test passed or not; File.Delete does
            // nothing when the file is absent.
            File.Delete(Path.Combine(TmsProgram.ProjectDirectory, "fw_Admin.bin"));
            File.Delete(Path.Combine(TmsProgram.ProjectDirectory, "wwwroot", "fw_Admin.bin"));
        }
    }

    /// <summary>
    /// A due script whose run ends in an exception (here: its stored bricks can't be read) is
    /// released again, not left "in execution".
    /// </summary>
    [Fact]
    public async Task AScriptWhoseRunFailsIsNotLeftBlocked()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using (var context = db.NewContext())
        {
            await Parameters.SetParameter(context, "ConfigurationInterval", "1");
            var gruppe = new Gruppe { Gruppenname = "Praxis", Gruppentyp = "Kartenterminal" };
            context.Gruppe.Add(gruppe);
            await context.SaveChangesAsync();
            // "{}" is a JSON object where a list of bricks is expected, so reading the due
            // script's bricks throws on the scheduler's side.
            context.Konfiguration.Add(new Konfiguration { GruppeId = gruppe.GruppeId, Benutzer = "Admin", Scriptname = "Unlesbar", ScriptRequest = "{}", NextExecution = DateTime.Now.AddMinutes(-1) });
            await context.SaveChangesAsync();
        }
        await using var program = await TmsProgram.StartAsync(db);

        // System.Text.Json reports such a mismatch with a message containing "could not be
        // converted". Waiting for it in the program output shows the run has failed.
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until && !program.Output.Contains("could not be converted"); ) await Task.Delay(300);
        Assert.Contains("could not be converted", program.Output);
        var frei = false;
        // After the failure, polls for up to 10 seconds until the row's InExecution flag is
        // cleared.
        for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !frei; await Task.Delay(300))
        {
            await using var check = db.NewContext();
            frei = !(await check.Konfiguration.SingleAsync(k => k.Scriptname == "Unlesbar")).InExecution;
        }
        Assert.True(frei);
    }
}
