/*
 * Checks the connector tree and resources screens, the service switches and the application log
 * pages. The first test seeds a connector, a context, a terminal and a card straight into a
 * database and reads their details back over HTTP. The log tests write a temporary log file and
 * start their own program with the log path pointed into that directory, so the pages read this
 * file. The last test sets two interval parameters before the program starts and checks that
 * switch requests change neither one, neither before the grant nor as GET requests afterwards.
 */
using System.IO.Compression;
using System.Net;
using BRIRENEX.Konnektor.Models;
using TMS.Tests.Support;

namespace TMS.Tests.ConnectorScreens;

/// <summary>Job 9: connector tree and resources details, device log export, application log (compiled view).</summary>
public class ProtokollUndBaumTests
{
    [Fact]
    public async Task BaumUndRessourcenZeigenKarteUndKartenterminalAusDenDaten()
    {
        // This is not a class fixture, so initialization is called by hand and the instance is
        // disposed at the end of the test.
        await using var p = new KonnektorProgramm();
        await p.InitializeAsync();
        int karteId;
        await using (var ctx = p.Db.NewContext())
        {
            var kon = new Konnektor { Bezeichnung = "B1", Konnektorname = "KB1", IPAddress = "127.0.0.9", HttpSDS = "http" };
            var ktx = new KonnektorKontext { Konnektor = kon, MandantId = "M1", ClientSystemId = "C1", WorkplaceId = "W1" };
            // The terminal and the card share the same context and CtId "CT1". The card detail is
            // expected to show the terminal name "Tresen".
            ctx.KonnektorKartenterminal.Add(new KonnektorKartenterminal { KonnektorKontext = ktx, CtId = "CT1", CardTerminalName = "Tresen", MACAddress = "00:11:22:33:44:55", IPAddress = "127.0.0.20", Slots = "4", Connected = true });
            var karte = new KonnektorKarte { KonnektorKontext = ktx, CtId = "CT1", SlotId = "1", CardType = "SMCB", ICCSN = "80276001", CardHandle = "H1", PinStatus = null, CertificateExpirationDate = DateTime.Now.AddYears(1) };
            ctx.KonnektorKarte.Add(karte);
            await ctx.SaveChangesAsync();
            // The id exists only after SaveChangesAsync has assigned it.
            karteId = karte.KonnektorKarteId;
        }

        // Only the redirect status of the index page is checked; its target is not followed.
        Assert.Equal(HttpStatusCode.Redirect, (await p.Client.GetAsync("/KonnektorBaum/Index")).StatusCode);
        var karte1 = await p.PostJsonAsync("/KonnektorBaum/GetKarteDetail", ("KartenId", karteId.ToString()));
        Assert.Contains("80276001", karte1.Text("detail"));
        Assert.Contains("Tresen", karte1.Text("detail"));

        Assert.Equal(HttpStatusCode.Redirect, (await p.Client.GetAsync("/KonnektorRessourcen/Index")).StatusCode);
        // The terminal is looked up by MAC address and connector name. Its detail lists the
        // context as mandant, client system and workplace, separated by commas.
        var kt = await p.PostJsonAsync("/KonnektorRessourcen/GetKartenterminalDetail", ("macadresse", "00:11:22:33:44:55"), ("konnektor", "B1"));
        Assert.Contains("M1, C1, W1", kt.Text("detail"));

        await using (var ctx = p.Db.NewContext())
        {
            // The parameter row is read with 300 as the given values before the switch. The later
            // Single lookup needs exactly one such row.
            await TerminalManagementsystem.Data.Parameters.GetParameter(ctx, "KonnektorRessourcesInterval", "300", "300");
        }
        // After switching off, the stored interval must start with "-".
        await p.PostAsync("/KonnektorRessourcen/Service", ("Switch", "false"));
        await using (var ctx = p.Db.NewContext())
            Assert.StartsWith("-", ctx.Parameter.Single(x => x.Parametername == "KonnektorRessourcesInterval").Parameterwert);

        // Ohne geladenes Protokoll gibt es nichts zu exportieren.
        Assert.Equal(HttpStatusCode.OK, (await p.Client.GetAsync("/KonnektorLog/ExportLogs")).StatusCode);
    }

    [Fact]
    public async Task AnwendungsprotokollZeigtUndExportiertDieFehlerDerLogdatei()
    {
        // The log directory comes from the directory of SERILOG_LOG_FILE_PATH. The page then opens
        // probe.log in it by name, not the configured tms.log.
        var verzeichnis = Directory.CreateTempSubdirectory("tms-log-").FullName;
        // One INF line, one ERR line and a continuation line. The page must show the ERR message
        // and not the INF one.
        await File.WriteAllLinesAsync(Path.Combine(verzeichnis, "probe.log"), new[]
        {
            "[2025-04-15 15:52:38 INF] Start => alles gut",
            "[2025-04-15 15:52:39 ERR] KonnektorBackgroundController => Konnektor nicht erreichbar",
            "   zweite Zeile"
        });
        // The log path must be known when the program starts, so this test uses its own database
        // and program instead of KonnektorProgramm.
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using var programm = await TmsProgram.StartAsync(db, new Dictionary<string, string> { ["SERILOG_LOG_FILE_PATH"] = Path.Combine(verzeichnis, "tms.log") });
        await programm.LoginAsync("Admin", "Richtig1Passwort");

        var seite = await programm.Client.GetStringAsync("/Logging/Index?Log=probe.log");
        Assert.Contains("Konnektor nicht erreichbar", seite);
        Assert.DoesNotContain("alles gut", seite);

        var export = await programm.Client.GetAsync("/Logging/ExportLog?Log=probe.log");
        using var zip = new ZipArchive(await export.Content.ReadAsStreamAsync());
        using var reader = new StreamReader(zip.Entries.Single().Open());
        // The exported zip holds exactly one entry. In it, the "source => message" text of a line
        // appears as level, source and message separated by " | ".
        Assert.Contains("ERR | KonnektorBackgroundController | Konnektor nicht erreichbar", await reader.ReadToEndAsync());
    }

    /// <summary>The export gives the selection it is asked for, not that of another page load in between.</summary>
    [Fact]
    public async Task AnwendungsprotokollExportGibtDieEigeneAuswahlAus()
    {
        var verzeichnis = Directory.CreateTempSubdirectory("tms-log-").FullName;
        await File.WriteAllLinesAsync(Path.Combine(verzeichnis, "probe.log"), new[]
        {
            "[2025-04-15 15:52:38 INF] Start => alles gut",
            "[2025-04-15 15:52:39 ERR] KonnektorBackgroundController => Konnektor nicht erreichbar"
        });
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using var programm = await TmsProgram.StartAsync(db, new Dictionary<string, string> { ["SERILOG_LOG_FILE_PATH"] = Path.Combine(verzeichnis, "tms.log") });
        await programm.LoginAsync("Admin", "Richtig1Passwort");

        // Two page loads with different levels come before the export. The export asks for Error
        // itself and must not take the Information selection of the last page load.
        await programm.Client.GetStringAsync("/Logging/Index?Log=probe.log&Loglevel=Error");
        await programm.Client.GetStringAsync("/Logging/Index?Log=probe.log&Loglevel=Information");
        var export = await programm.Client.GetAsync("/Logging/ExportLog?Log=probe.log&Loglevel=Error");
        using var zip = new ZipArchive(await export.Content.ReadAsStreamAsync());
        using var reader = new StreamReader(zip.Entries.Single().Open());
        var text = await reader.ReadToEndAsync();
        Assert.Contains("Konnektor nicht erreichbar", text);
        Assert.DoesNotContain("alles gut", text);
    }

    /// <summary>The switches of the connector services change nothing without the Konnektoren grant, nor through a link.</summary>
    [Fact]
    public async Task DienstSchalterBrauchenKonnektorRechtUndPost()
    {
        // Both interval parameters are created at 300 before the program starts.
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using (var ctx = db.NewContext())
        {
            await TerminalManagementsystem.Data.Parameters.GetParameter(ctx, "KonnektorRessourcesInterval", "300", "300");
            await TerminalManagementsystem.Data.Parameters.GetParameter(ctx, "KonnektorProveInterval", "300", "300");
        }
        await using var programm = await TmsProgram.StartAsync(db);
        // Ohne Lizenz nimmt die Anmeldung der Rolle die Konnektoren-Rechte.
        await programm.LoginAsync("Admin", "Richtig1Passwort");
        // These POSTs run before the grant, while the login has removed the connector rights.
        foreach (var pfad in new[] { "/KonnektorRessourcen/Service", "/Konnektor/Service" })
            await programm.Client.PostAsync(pfad, new FormUrlEncodedContent(new Dictionary<string, string> { ["Switch"] = "false" }));
        await db.GrantAsync("Konnektoren");
        // With the grant in place, the switches are only called by GET with the query value.
        foreach (var pfad in new[] { "/KonnektorRessourcen/Service", "/Konnektor/Service" })
            await programm.Client.GetAsync(pfad + "?Switch=false");

        await using (var ctx = db.NewContext())
        {
            // Both values stay 300: neither the POST without the grant nor the GET with it changed
            // them.
            Assert.Equal("300", ctx.Parameter.Single(x => x.Parametername == "KonnektorRessourcesInterval").Parameterwert);
            Assert.Equal("300", ctx.Parameter.Single(x => x.Parametername == "KonnektorProveInterval").Parameterwert);
        }
    }
}
