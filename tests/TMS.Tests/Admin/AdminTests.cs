using System.Diagnostics;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Admin;

public class AdminTests
{
    /// <summary>
    /// Written into the database by StartLoggedInAsync and then used for the login, so both steps
    /// see the same value.
    /// </summary>
    private const string Passwort = "Richtig1Passwort";

    /// <summary>
    /// The password has to be stored before the program starts and logs in. Optional settings are
    /// handed on unchanged to TmsProgram.StartAsync.
    /// </summary>
    private static async Task<TmsProgram> StartLoggedInAsync(TmsDatabase db, IDictionary<string, string>? settings = null)
    {
        await db.SetPasswordAsync("Admin", Passwort);
        var program = await TmsProgram.StartAsync(db, settings);
        await program.LoginAsync("Admin", Passwort);
        return program;
    }

    /// <summary>
    /// The status code is not checked, so an error answer that carries a JSON body still comes back
    /// for the assertions. A body that is not JSON makes JsonDocument.Parse throw.
    /// </summary>
    private static async Task<JsonElement> PostJsonAsync(TmsProgram program, string path, Dictionary<string, string> form)
    {
        var response = await program.Client.PostAsync(path, new FormUrlEncodedContent(form));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Backup made by the program (CreateBackup), rows changed afterwards, the backup played back
    /// (ImportBackup): the changed rows are as in the backup and new rows still get fresh keys.
    /// </summary>
    [Fact]
    public async Task BackupRoundTripRestoresRows()
    {
        await using var db = await TmsDatabase.CreateAsync();
        // Written as the backup directory before the program starts. The test then expects exactly
        // one backup file in it.
        var verzeichnis = Directory.CreateTempSubdirectory("tms-backup-").FullName;
        await using (var context = db.NewContext())
        {
            await BackupParameters.WriteDirectoryAsync(context, verzeichnis);
        }
        await using var program = await StartLoggedInAsync(db);

        // The background services create their parameters on their first runs; the backup is made
        // once the table has settled, since rows written during an export change its counts.
        for (int vorher = -1, jetzt = 0; vorher != jetzt; await Task.Delay(2000))
        {
            await using var context = db.NewContext();
            (vorher, jetzt) = (jetzt, await context.Parameter.CountAsync());
        }
        var erstellt = await PostJsonAsync(program, "/Administration/CreateBackup", new());
        Assert.True(erstellt.TryGetProperty("message", out var meldung), erstellt.ToString());
        Assert.Contains("wurde im Verzeichnis", meldung.GetString());
        // Assert.Single fails if there are no .tmsbak files or more than one. Only the file name
        // is passed on, because ImportBackup takes the name and the directory separately.
        var datei = Path.GetFileName(Assert.Single(Directory.GetFiles(verzeichnis, "*.tmsbak")));

        // The Mandant count and the Admin e-mail are recorded from before the import. After the
        // backup one Mandant is added and the e-mail is changed, so the import has something to
        // undo.
        int mandanten;
        await using (var context = db.NewContext())
        {
            mandanten = await context.Mandant.CountAsync();
            context.Mandant.Add(new Mandant { Mandantenname = "NachDemBackup", ParentMandantId = 0 });
            (await context.Benutzer.SingleAsync(b => b.Benutzername == "Admin")).EMail = "geaendert@example.invalid";
            await context.SaveChangesAsync();
        }

        var eingespielt = await PostJsonAsync(program, "/Administration/ImportBackup", new() { ["Name"] = datei, ["Directory"] = verzeichnis });
        // The whole answer is given as the failure message, so an unexpected error text shows in
        // the test output.
        Assert.False(eingespielt.TryGetProperty("errormessage", out _), eingespielt.ToString());
        Assert.Contains("wurde eingespielt", eingespielt.GetProperty("message").GetString());

        await using (var context = db.NewContext())
        {
            Assert.Equal(mandanten, await context.Mandant.CountAsync());
            Assert.False(await context.Mandant.AnyAsync(m => m.Mandantenname == "NachDemBackup"));
            // The Admin address must be back to the value it held when the backup was made, not
            // the one changed afterwards.
            Assert.Equal("tms@musterfirma.example", (await context.Benutzer.SingleAsync(b => b.Benutzername == "Admin")).EMail);
            // Inserting a row after the import checks that keys are still generated. If the insert
            // fails, the test throws here.
            context.Mandant.Add(new Mandant { Mandantenname = "NachDemEinspielen", ParentMandantId = 0 });
            await context.SaveChangesAsync();
        }
        Directory.Delete(verzeichnis, true);
    }

    [Fact]
    public async Task InspectRejectsAFileThatIsNoBackup()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await StartLoggedInAsync(db);

        // The part is named "file" and has the file name fremd.json. Its content is JSON, but not
        // a backup, and the error text must name the uploaded file.
        var form = new MultipartFormDataContent { { new StringContent("{\"kein\":\"Backup\"}"), "file", "fremd.json" } };
        var response = await program.Client.PostAsync("/Administration/InspectBackup", form);
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Contains("fremd.json", json.GetProperty("errormessage").GetString());
    }

    /// <summary>Without a licence the user package has no room: the registration is refused.</summary>
    [Fact]
    public async Task RegistrationWithoutLicenceIsRefused()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await StartLoggedInAsync(db);
        int mandantId;
        await using (var context = db.NewContext())
        {
            // The first Mandant in the table serves as the owner of the new user.
            mandantId = await context.Mandant.Select(m => m.MandantId).FirstAsync();
        }

        // The token is read from the register page of this Mandant and posted back as
        // __RequestVerificationToken with the form.
        var token = await program.AntiforgeryTokenAsync($"/Benutzer/Register/{mandantId}");
        var response = await program.Client.PostAsync("/Benutzer/Register", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["MandantId"] = mandantId.ToString(),
            ["Benutzername"] = "Neu",
            ["EMail"] = "neu@example.invalid",
            ["Role"] = "Benutzer",
            ["__RequestVerificationToken"] = token
        }));

        // The answer is an HTML page in which the umlaut may be entity-encoded, so it is decoded
        // before the text is searched.
        Assert.Contains("Es können keine Benutzer mehr erstellt werden.", System.Net.WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        await using var check = db.NewContext();
        // Besides the message, no user row may have been written.
        Assert.False(await check.Benutzer.AnyAsync(b => b.Benutzername == "Neu"));
    }

    /// <summary>A number beyond the range in the description is stored as the range's bound.</summary>
    [Fact]
    public async Task ChangeParameterClampsToTheRange()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using (var context = db.NewContext())
        {
            // Stored with its description "(1-32)" the way the configuration job first reads it.
            await Parameters.GetParameter(context, "QueueSizeKTsInConfig", "10", "10");
        }
        await using var program = await StartLoggedInAsync(db);

        // The description gives the range 1 to 32. 500 lies above it, so the stored and returned
        // value must be the upper bound, 32.
        var antwort = await PostJsonAsync(program, "/Administration/ChangeParameter", new() { ["Parameter"] = "QueueSizeKTsInConfig", ["Wert"] = "500" });

        Assert.Equal("32", antwort.GetProperty("parameterwert").GetString());
        await using var check = db.NewContext();
        Assert.Equal("32", (await check.Parameter.SingleAsync(p => p.Parametername == "QueueSizeKTsInConfig")).Parameterwert);
    }

    /// <summary>A saved text value is shown in the parameter dialog as the text it is.</summary>
    [Fact]
    public async Task ParameterDialogShowsTheSavedTextAsText()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await StartLoggedInAsync(db);
        await using (var context = db.NewContext())
        {
            // Unlike the clamping test, the parameter is seeded while the program is already
            // running.
            await Parameters.GetParameter(context, "StandardInfoSubjectList", "Standort;Arbeitsplatz;Kontakt", "Standort;Arbeitsplatz;Kontakt");
        }

        await PostJsonAsync(program, "/Administration/ChangeParameter", new() { ["Parameter"] = "StandardInfoSubjectList", ["Wert"] = "Standort;Raum <EG>;Kontakt" });
        var dialog = JsonDocument.Parse(await program.Client.GetStringAsync("/Administration/ShowParameter?Parameter=StandardInfoSubjectList")).RootElement;

        // The angle brackets must arrive encoded inside the textarea, so the dialog shows them as
        // text and not as markup.
        Assert.Contains(">Standort;Raum &lt;EG&gt;;Kontakt</textarea>", dialog.GetProperty("showcontent").GetString());
    }

    /// <summary>Without the right "Administration ändern" a parameter stays as it is.</summary>
    [Fact]
    public async Task ChangeParameterNeedsTheChangeRight()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await StartLoggedInAsync(db);
        await using (var context = db.NewContext())
        {
            await Parameters.GetParameter(context, "QueueSizeKTsInConfig", "10", "10");
            // Every role assignment of the Administration/Change right is removed, so no role
            // holds it, including Admin's.
            var recht = await context.Berechtigung.SingleAsync(b => b.Funktionsname == "Administration" && b.Funktion == "Change");
            context.RollenBerechtigung.RemoveRange(context.RollenBerechtigung.Where(r => r.BerechtigungId == recht.BerechtigungId));
            await context.SaveChangesAsync();
        }

        // 20 lies inside the range, so the only thing that can keep the stored 10 is the missing
        // right.
        var antwort = await PostJsonAsync(program, "/Administration/ChangeParameter", new() { ["Parameter"] = "QueueSizeKTsInConfig", ["Wert"] = "20" });

        Assert.Contains("Administration ändern", antwort.GetProperty("errormessage").GetString());
        await using var check = db.NewContext();
        Assert.Equal("10", (await check.Parameter.SingleAsync(p => p.Parametername == "QueueSizeKTsInConfig")).Parameterwert);
    }

    /// <summary>A Mandant whose card terminals are managed here is not offered for deletion.</summary>
    [Fact]
    public async Task MandantWithCardTerminalsIsNotDeleted()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await StartLoggedInAsync(db);
        int mandantId;
        await using (var context = db.NewContext())
        {
            var mandant = new Mandant { Mandantenname = "Praxis Nord", ParentMandantId = 0 };
            context.Mandant.Add(mandant);
            await context.SaveChangesAsync();
            mandantId = mandant.MandantId;
            // A card terminal row tied to the new Mandant is what marks the Mandant as in use.
            context.Kartenterminal.Add(new Kartenterminal { MandantId = mandantId, SICCTName = "KT-Nord", MacAdresse = "00:1B:B5:00:00:09", IpAdresse = "127.0.0.29", SerialNumber = "", ActiveInterface = "ethernet", Benutzer = "admin", Passwort = "12345678", Version = "", Hersteller = "Cherry", ErreichbarkeitStartzeit = DateTime.Now });
            await context.SaveChangesAsync();
        }

        // Deletion is reached with a plain GET and answers with JSON.
        var antwort = JsonDocument.Parse(await program.Client.GetStringAsync($"/Mandant/DeleteMandant/{mandantId}")).RootElement;

        Assert.Contains("im KMS verwendet", antwort.GetProperty("errormessage").GetString());
    }

    /// <summary>The licence server stand-in refuses: its error text is what the licence page shows.</summary>
    [Fact]
    public async Task LicenceServerRefusalReachesThePage()
    {
        var port = TmsProgram.FreePort();
        var skript = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "licence-server", "server.py");
        // -u turns off Python's output buffering, so the startup line can be read while the server
        // keeps running.
        using var server = Process.Start(new ProcessStartInfo("python3", $"-u {skript} --port {port}") { RedirectStandardOutput = true, UseShellExecute = false })!;
        try
        {
            // Waiting for the startup line means the server is listening before the program
            // contacts it.
            Assert.StartsWith("licence-server: https", await server.StandardOutput.ReadLineAsync());
            await using var db = await TmsDatabase.CreateAsync();
            await using var program = await StartLoggedInAsync(db, new Dictionary<string, string>
            {
                ["LizenzUrl"] = $"https://127.0.0.1:{port}/",
                ["SSL_CERT_FILE"] = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "licence-server", "certs", "ca.pem")
            });

            var antwort = await PostJsonAsync(program, "/Administration/GetLicence", new() { ["Benutzer"] = "kunde", ["Passwort"] = "geheim" });

            // The error text must quote the user name and say that the user is not activated.
            Assert.Contains("\"kunde\"", antwort.GetProperty("errormessage").GetString());
            Assert.Contains("nicht freigeschaltet", antwort.GetProperty("errormessage").GetString());
            await using var context = db.NewContext();
            // A refused licence must leave no stored licence file.
            Assert.Null((await StoredLicence.GetStoredLicence(context)).lizenzDatei);
        }
        finally
        {
            // The server is killed in finally, so it also ends when an assertion fails.
            server.Kill();
        }
    }
}
