using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TerminalManagementsystem.Controllers;
using TerminalManagementsystem.Data;
using static TMS.Tests.ConnectorScreens.KonnektorStandIn;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// Job 12 and job 8: the two connector background services (built as the program builds them,
/// their per-connector work run behind the licence check) fill status, terminals and cards from
/// the stand-in; the managed cards and their PIN operations then run on those rows.
/// </summary>
[Collection("Konnektor-Stand-in")]
public class HintergrundUndKartenTests : IClassFixture<KonnektorProgramm>
{
    private readonly KonnektorProgramm _p;

    public HintergrundUndKartenTests(KonnektorProgramm p)
    {
        _p = p;
        // xUnit creates a new instance of the class for each test, so this blocking call runs
        // before every test.
        StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// A new provider is built on each call. Every scope it creates resolves a fresh context on the
    /// fixture's database. If the job has no constructor taking a scope factory and a
    /// configuration, Activator throws.
    /// </summary>
    private T Dienst<T>() where T : BackgroundService
    {
        var services = new ServiceCollection();
        services.AddScoped<TMSContext>(_ => _p.Db.NewContext());
        var provider = services.BuildServiceProvider();
        return (T)Activator.CreateInstance(typeof(T), provider.GetRequiredService<IServiceScopeFactory>(), new ConfigurationBuilder().Build())!;
    }

    /// <summary>
    /// DoWork is looked up by name as a non-public instance method and called without arguments.
    /// The Task it returns is what the test awaits.
    /// </summary>
    private static Task ArbeitAsync(object dienst) =>
        (Task)dienst.GetType().GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(dienst, null)!;

    private async Task KonnektorMitKontextAsync(string bezeichnung, string ip)
    {
        Assert.Null((await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", ip), ("http", "https"), ("bezeichnung", bezeichnung))).Text("errormessage"));
        Assert.Null((await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", bezeichnung), ("benutzer", Benutzer), ("passwort", Passwort))).Text("errormessage"));
        Assert.Null((await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", bezeichnung), ("kontexteString", "[{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP1\"}]"))).Text("errormessage"));
    }

    [Fact]
    public async Task OhneLizenzRuhenDieSchleifen()
    {
        await KonnektorMitKontextAsync("Ruhe", Secunet);
        var status = Dienst<KonnektorBackgroundController>();
        var ressourcen = Dienst<KonnektorRessourcenBackgroundController>();
        // Both jobs run as hosted services for three seconds. Without a licence they must write
        // nothing for the connector.
        await status.StartAsync(CancellationToken.None);
        await ressourcen.StartAsync(CancellationToken.None);
        await Task.Delay(3000);
        await status.StopAsync(CancellationToken.None);
        await ressourcen.StopAsync(CancellationToken.None);

        await using var ctx = _p.Db.NewContext();
        var k = await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Ruhe");
        Assert.False(await ctx.KonnektorBetriebsstatus.AnyAsync(b => b.KonnektorId == k.KonnektorId));
        Assert.False(await ctx.KonnektorKarte.AnyAsync(c => c.KonnektorKontext!.KonnektorId == k.KonnektorId));
    }

    [Fact]
    public async Task StatusRessourcenUndVerwalteteKartenMitPinVorgaengen()
    {
        await KonnektorMitKontextAsync("Karten-S", Secunet);
        await using (var ctx = _p.Db.NewContext())
        {
            var k = await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Karten-S");
            // TIStatus is set to false first, so the later check shows that the status job wrote
            // it back.
            k.TIStatus = false;
            await ctx.SaveChangesAsync();
        }

        // One pass of the status job, then one pass of the resources job. Together they fill the
        // operating status, the cards and the managed cards that the checks below read.
        await ArbeitAsync(Dienst<KonnektorBackgroundController>());
        await ArbeitAsync(Dienst<KonnektorRessourcenBackgroundController>());

        await using (var ctx = _p.Db.NewContext())
        {
            var k = await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Karten-S");
            Assert.True(k.LANStatus);
            Assert.True(k.TIStatus);
            Assert.True(await ctx.KonnektorBetriebsstatus.AnyAsync(b => b.KonnektorId == k.KonnektorId && b.ErrorCondition == "EC_CardTerminal_Software_Out_Of_Date"));
            // Three cards are expected under the connector. Of those, 17222 is taken into the
            // managed cards and 17444 is not.
            Assert.Equal(3, await ctx.KonnektorKarte.CountAsync(c => c.KonnektorKontext!.KonnektorId == k.KonnektorId));
            Assert.Equal("VERIFIABLE (Versuche=3)", (await ctx.KonnektorKarte.SingleAsync(c => c.ICCSN == "80276883110000017222")).PinStatus);
            Assert.True(await ctx.KarteVerwaltet.AnyAsync(c => c.ICCSN == "80276883110000017222"));
            Assert.False(await ctx.KarteVerwaltet.AnyAsync(c => c.ICCSN == "80276883110000017444"));
        }
        var zustand = await _p.PostJsonAsync("/Konnektor/ShowBetriebszustand", ("bezeichnung", "Karten-S"));
        Assert.Contains("EC_CardTerminal_Software_Out_Of_Date", zustand.Text("content"));

        Assert.Equal(System.Net.HttpStatusCode.Redirect, (await _p.Client.GetAsync("/KartenVerwaltet/Index")).StatusCode);
        var detail = await _p.PostJsonAsync("/KartenVerwaltet/GetKarteDetail", ("iccsn", "80276883110000017222"), ("konnektor", "Karten-S"));
        Assert.Contains("Praxis Dr. Muster", detail.Text("detail"));

        // With remotePin false, Verify must answer VERIFIED and return the Mandant of the given
        // context.
        var verifiziert = await _p.PostJsonAsync("/KartenVerwaltet/Verify", ("provider", "SECUN"), ("ipAddress", Secunet), ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1"), ("remotePin", "false"));
        Assert.Null(verifiziert.Text("errormessage"));
        Assert.Equal("VERIFIED", verifiziert.Text("pinstatus"));
        Assert.Equal("Mandant1", verifiziert.Text("mandantid"));

        // The PIN.CH is changed on card 17333 and then tested, after which its PIN.QES is
        // unblocked.
        var gewechselt = await _p.PostJsonAsync("/KartenVerwaltet/PinChange", ("iccsn", "80276883110000017333"), ("kontext", "Mandant1,CS1,AP1"), ("pintype", "PIN.CH"));
        Assert.Contains("=> OK", gewechselt.Text("message"));
        var geaendert = await _p.PostJsonAsync("/KartenVerwaltet/TestPin", ("iccsn", "80276883110000017333"), ("kontext", "Mandant1,CS1,AP1"), ("pintype", "PIN.CH"));
        Assert.Null(geaendert.Text("errormessage"));
        var entsperrt = await _p.PostJsonAsync("/KartenVerwaltet/PinUnblock", ("iccsn", "80276883110000017333"), ("pintype", "PIN.QES"));
        Assert.Null(entsperrt.Text("errormessage"));
        Assert.Contains("OK", entsperrt.Text("message"));

        // The context carries the connector id as its fourth field. A remote PIN for a card that
        // is not in the boarding list must be refused.
        var ohneBoarding = await _p.PostJsonAsync("/KartenVerwaltet/AuthenticateVerifyPin", ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1," + await KonnektorIdAsync("Karten-S")), ("remotePin", "true"));
        Assert.Contains("nicht in der Boarding-Liste", ohneBoarding.Text("errormessage"));

        var export = await _p.PostAsync("/KartenVerwaltet/Export");
        Assert.Equal("application/zip", export.Content.Headers.ContentType?.MediaType);
        using (var zip = new System.IO.Compression.ZipArchive(await export.Content.ReadAsStreamAsync()))
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new BinaryReader(zip.Entries.Single().Open()).ReadBytes(2));
        var geloescht = await _p.PostJsonAsync("/KartenVerwaltet/DeleteKarte", ("iccsn", "80276883110000017222"));
        Assert.Null(geloescht.Text("errormessage"));
    }

    [Fact]
    public async Task StatusLaeuftMitUngueltigemSdsTimeoutWeiter()
    {
        await KonnektorMitKontextAsync("Sds-Zeit", Secunet);
        await using (var ctx = _p.Db.NewContext())
        {
            (await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Sds-Zeit")).LANStatus = false;
            await Parameters.GetParameter(ctx, "SDSTimeout", "1000", "1000");
            await Parameters.SetParameter(ctx, "SDSTimeout", "1,5");
            await ctx.SaveChangesAsync();
        }
        try
        {
            await ArbeitAsync(Dienst<KonnektorBackgroundController>());
        }
        finally
        {
            await using var ctx = _p.Db.NewContext();
            // The timeout is set back in finally, because the database outlives this test.
            await Parameters.SetParameter(ctx, "SDSTimeout", "1000");
        }

        await using (var ctx = _p.Db.NewContext())
            Assert.True((await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Sds-Zeit")).LANStatus);
        Assert.Null((await _p.PostJsonAsync("/Konnektor/DeleteKonnektor", ("bezeichnungen", "Sds-Zeit"))).Text("errormessage"));
    }

    [Fact]
    public async Task VerifyOhneRemotePinBehaeltDieGespeicherteKartenPin()
    {
        await KonnektorMitKontextAsync("Pin-S", Secunet);
        await ArbeitAsync(Dienst<KonnektorRessourcenBackgroundController>());
        await using (var ctx = _p.Db.NewContext())
        {
            (await ctx.KarteVerwaltet.SingleAsync(c => c.ICCSN == "80276883110000017222")).KartenPin = "123456";
            await ctx.SaveChangesAsync();
        }

        var verifiziert = await _p.PostJsonAsync("/KartenVerwaltet/Verify", ("provider", "SECUN"), ("ipAddress", Secunet), ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1"), ("remotePin", "false"));
        Assert.Equal("VERIFIED", verifiziert.Text("pinstatus"));
        await using (var ctx = _p.Db.NewContext())
            Assert.Equal("123456", (await ctx.KarteVerwaltet.SingleAsync(c => c.ICCSN == "80276883110000017222")).KartenPin);

        // Die PIN der SMC-B im Stand-in wieder auf VERIFIABLE (Versuche=3) setzen.
        Assert.Null((await _p.PostJsonAsync("/KartenVerwaltet/TestPin", ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1"), ("pintype", "PIN.SMC"))).Text("errormessage"));
        Assert.Null((await _p.PostJsonAsync("/Konnektor/DeleteKonnektor", ("bezeichnungen", "Pin-S"))).Text("errormessage"));
    }

    [Fact]
    public async Task PinVerifyLaedtDenKonnektorDerKarte()
    {
        await KonnektorMitKontextAsync("PinVerify-S", Secunet);
        try
        {
            await ArbeitAsync(Dienst<KonnektorRessourcenBackgroundController>());
            // Unlike Verify, this call names the connector by address, vendor and password.
            var verifiziert = await _p.PostJsonAsync("/KartenVerwaltet/PinVerify", ("ipAddress", Secunet), ("provider", "SECUN"), ("passwort", "12345678"), ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1"), ("remotePin", "false"));
            Assert.Null(verifiziert.Text("errormessage"));
            Assert.Contains("=> OK", verifiziert.Text("message"));

            // Die PIN der SMC-B im Stand-in wieder auf VERIFIABLE (Versuche=3) setzen.
            Assert.Null((await _p.PostJsonAsync("/KartenVerwaltet/TestPin", ("iccsn", "80276883110000017222"), ("kontext", "Mandant1,CS1,AP1"), ("pintype", "PIN.SMC"))).Text("errormessage"));
        }
        finally
        {
            // The connector is deleted even when an assertion fails, because the fixture's
            // database outlives this test.
            Assert.Null((await _p.PostJsonAsync("/Konnektor/DeleteKonnektor", ("bezeichnungen", "PinVerify-S"))).Text("errormessage"));
        }
    }

    /// <summary>
    /// SingleAsync throws unless exactly one connector has this name.
    /// </summary>
    private async Task<int> KonnektorIdAsync(string bezeichnung)
    {
        await using var ctx = _p.Db.NewContext();
        return (await ctx.Konnektor.SingleAsync(k => k.Bezeichnung == bezeichnung)).KonnektorId;
    }
}
