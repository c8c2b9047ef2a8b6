/*
 * Starts the program and its database from scratch and checks what the start leaves behind:
 * applied migrations, seeded rows and parameters, and adoption of a schema without migration
 * history. It also covers the first-login mail flow, login lockout, per-user dashboard order and
 * the error page outside Development. The database tests work on TmsDatabase contexts directly.
 * The others run the built program through TmsProgram and talk HTTP with its cookie-keeping
 * client. ParseMail turns the text captured by SmtpCapture into the mail body from which the flow
 * takes its link and one-time password.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Start;

public class StartTests
{
    [Fact]
    public async Task EmptyDatabaseIsMigratedAndBooted()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var context = db.NewContext();

        // No pending migrations, and as many applied as the assembly defines, so creating the
        // database ran the whole migration chain.
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        Assert.Equal(context.Database.GetMigrations().Count(), (await context.Database.GetAppliedMigrationsAsync()).Count());
        // Bootup registers the monitoring event catalogue and the parameters.
        Assert.True(await context.Ereignis.CountAsync() >= 23);
        Assert.Contains(await context.Ereignis.Select(e => e.Ereignisname).ToListAsync(), n => n == "SyncTMSKontexte");
        // The seeded administrator has the fixed id -1.
        Assert.Equal("Admin", (await context.Benutzer.SingleAsync(b => b.BenutzerId == -1)).Benutzername);
    }

    /// <summary>The seeded administrator has to change the shipped password at its first login.</summary>
    [Fact]
    public async Task SeededAdministratorMustChangeItsPassword()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var context = db.NewContext();

        Assert.True((await context.Benutzer.SingleAsync(b => b.BenutzerId == -1)).FirstLogin);
    }

    /// <summary>
    /// Every start deletes unknown parameters; those the program reads elsewhere survive a restart.
    /// </summary>
    [Fact]
    public async Task ParametersReadElsewhereSurviveTheNextStart()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using (var context = db.NewContext())
        {
            // One parameter the program knows and one it does not are written, then Bootup runs as
            // it would on a restart.
            await Parameters.SetParameter(context, "ProxyOwnPublicIpAddress", "127.0.0.9");
            await Parameters.SetParameter(context, "Unbekannt", "1");
            await new Bootup(context).Exec();
        }

        // A new context reads the stored state, not entities cached by the first one.
        await using var check = db.NewContext();
        Assert.Equal("127.0.0.9", await Parameters.GetParameter(check, "ProxyOwnPublicIpAddress"));
        Assert.False(await check.Parameter.AnyAsync(p => p.Parametername == "Unbekannt"));
    }

    /// <summary>
    /// A database whose schema exists without EF history is adopted: every migration is recorded,
    /// none runs again, and missing seed rows are put back.
    /// </summary>
    [Fact]
    public async Task DatabaseWithoutHistoryIsAdopted()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using (var context = db.NewContext())
        {
            // Dropping the history table and the seed parameter -2 leaves an existing schema
            // without EF history, plus a seed gap the migrator has to refill.
            await context.Database.ExecuteSqlRawAsync("DROP TABLE \"__EFMigrationsHistory\"; DELETE FROM \"Parameter\" WHERE \"ParameterId\" = -2");
        }

        await using (var context = db.NewContext())
        {
            // Runs in a fresh context after the raw SQL; afterwards every migration must be
            // recorded as applied and the seed row must be back.
            await new DatabaseMigrator(context, true).MigrateAsync();
        }

        await using var check = db.NewContext();
        Assert.Equal(check.Database.GetMigrations().Count(), (await check.Database.GetAppliedMigrationsAsync()).Count());
        Assert.True(await check.Parameter.AnyAsync(p => p.ParameterId == -2));
    }

    /// <summary>
    /// First login as a new user would: password reset by mail, new password through the mailed
    /// link, then login and dashboard; a wrong password is refused and counted.
    /// </summary>
    [Fact]
    public async Task FirstLoginThroughResetMailChangeAndLogin()
    {
        // Captures outgoing mail; its Settings are handed to the program so mail goes to the
        // capture.
        await using var smtp = new SmtpCapture();
        await using var db = await TmsDatabase.CreateAsync();
        await using var program = await TmsProgram.StartAsync(db, smtp.Settings);
        var client = program.Client;

        // The reset is requested by mail address, without being logged in.
        var reset = await client.PostAsync("/Benutzer/ResetPasswordByUser", new FormUrlEncodedContent(new Dictionary<string, string> { ["Email"] = "tms@musterfirma.example" }));
        Assert.Contains("Das Passwort wurde zurückgesetzt", await reset.Content.ReadAsStringAsync());

        // Waits until the capture has printed one whole message, then extracts its body.
        var mail = ParseMail(await smtp.WaitForAsync("END MESSAGE"));
        // The link sits in a single-quoted href of the HTML body. The &amp; entity is turned back
        // into & so the query string is usable.
        var link = Regex.Match(mail, "href='([^']*ChangePW\\?id=[^']*)'").Groups[1].Value.Replace("&amp;", "&");
        // The one-time password follows the phrase asking for the old password and consists of
        // letters and digits only.
        var oneTimePassword = Regex.Match(mail, "altes Passwort ein: ([A-Za-z0-9]+)").Groups[1].Value;
        Assert.NotEmpty(link);
        Assert.NotEmpty(oneTimePassword);

        // The mailed link is absolute; only its path and query are used, so the request goes to
        // the test program's base address.
        var changePage = await client.GetStringAsync(new Uri(link).PathAndQuery);
        Assert.Contains("Admin", changePage);
        // The one-time password is sent as the old password, with the new one twice.
        var changed = await client.PostAsync("/Benutzer/ChangePW", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Benutzername"] = "Admin",
            ["passwordOld"] = oneTimePassword,
            ["passwordNew1"] = "Neues1Passwort",
            ["passwordNew2"] = "Neues1Passwort",
            ["token"] = "123",
            ["totp"] = "false"
        }));
        var changedHtml = WebUtility.HtmlDecode(await changed.Content.ReadAsStringAsync());
        Assert.Contains("Ihr Passwort wurde geändert.", changedHtml);

        // A wrong password returns the login page with the message, not a redirect.
        var wrong = await program.LoginAsync("Admin", "Falsch1Passwort");
        Assert.Contains("Benutzername oder Passwort ungültig.", WebUtility.HtmlDecode(await wrong.Content.ReadAsStringAsync()));

        var login = await program.LoginAsync("Admin", "Neues1Passwort");
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        // With the session cookie from the login, the root page renders the dashboard including
        // the BOARDING tile.
        var dashboard = await client.GetStringAsync("/");
        Assert.Contains("Dashboard", dashboard);
        Assert.Contains("BOARDING", dashboard);

        // The Swagger document and the information page answer while logged in; logout answers
        // with a redirect.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/swagger/v1/swagger.json")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Home/Information")).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Logout")).StatusCode);
    }

    [Fact]
    public async Task ThirdWrongPasswordBlocksTheFourthAttempt()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using var program = await TmsProgram.StartAsync(db);

        // Each of the three wrong attempts still gets the login page with status 200.
        for (var i = 0; i < 3; i++)
        {
            Assert.Equal(HttpStatusCode.OK, (await program.LoginAsync("Admin", "Falsch1Passwort")).StatusCode);
        }
        // The fourth attempt gets 429 even with the right password, so the block follows the count
        // of failures, not the password given.
        Assert.Equal(HttpStatusCode.TooManyRequests, (await program.LoginAsync("Admin", "Richtig1Passwort")).StatusCode);
    }

    [Fact]
    public async Task DashboardOrderIsStoredPerUser()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using var program = await TmsProgram.StartAsync(db);
        await program.LoginAsync("Admin", "Richtig1Passwort");

        // Order is a semicolon-separated list. Removing WIREGUARD from BOARDING;WIREGUARD leaves
        // BOARDING; with its trailing separator, stored in one row for the user.
        await program.Client.PostAsync("/Home/ChangeDashboardOrder", new FormUrlEncodedContent(new Dictionary<string, string> { ["order"] = "BOARDING;WIREGUARD" }));
        await program.Client.PostAsync("/Home/RemoveDashboard", new FormUrlEncodedContent(new Dictionary<string, string> { ["col"] = "WIREGUARD" }));

        await using var context = db.NewContext();
        Assert.Equal("BOARDING;", (await context.DashboardOrder.SingleAsync(d => d.Benutzer == "Admin")).Order);
    }

    /// <summary>
    /// Outside Development an exception in a POST ends in the error page: the exception handler
    /// re-executes the request after its body has been read.
    /// </summary>
    [Fact]
    public async Task FailingPostEndsInTheErrorPage()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Richtig1Passwort");
        // Passing ASPNETCORE_ENVIRONMENT as a setting replaces the Development default, because
        // StartAsync applies settings after its defaults.
        await using var program = await TmsProgram.StartAsync(db, new Dictionary<string, string> { ["ASPNETCORE_ENVIRONMENT"] = "Production" });
        await program.LoginAsync("Admin", "Richtig1Passwort");

        // A role name that does not exist makes the action fail, which is the exception the
        // handler turns into the error page.
        var antwort = await program.Client.PostAsync("/Benutzer/NewRole", new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = "-1", ["Rolle"] = "Unbekannt" }));

        Assert.Equal(HttpStatusCode.InternalServerError, antwort.StatusCode);
        Assert.Contains("Bei der Bearbeitung Ihrer Anfrage ist ein Fehler aufgetreten.", await antwort.Content.ReadAsStringAsync());
    }

    /// <summary>The body of the printed mail, decoded from its transfer encoding.</summary>
    private static string ParseMail(string printed)
    {
        // Keeps only the text between the capture's begin and end markers. It then skips leading
        // blank lines and the mail and rcpt option lines, so the MIME parser starts at the
        // headers.
        var lines = printed.Split("---------- MESSAGE FOLLOWS ----------")[1].Split("------------ END MESSAGE ------------")[0]
            .Split('\n').SkipWhile(l => l.Trim().Length == 0 || l.StartsWith("mail options:") || l.StartsWith("rcpt options:"));
        var text = string.Join("\n", lines);
        // MimeKit undoes the transfer encoding. The HTML body is preferred, and the text body
        // serves mails without one.
        var message = MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));
        return message.HtmlBody ?? message.TextBody;
    }
}
