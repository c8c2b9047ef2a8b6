using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;
using static TMS.Tests.ConnectorScreens.KonnektorStandIn;

namespace TMS.Tests.ConnectorScreens;

/// <summary>Job 7: pairing a terminal at the connector and the workplaces assigned to it, against the connector stand-in.</summary>
[Collection("Konnektor-Stand-in")]
public class ArbeitsplatzTests : IClassFixture<KonnektorProgramm>
{
    /// <summary>
    /// The same MAC goes into the Boarding row and into the lokalkts list of the workplace JSON,
    /// which ties the terminal to workplace AP1.
    /// </summary>
    private const string Mac = "00:1B:B5:00:00:01";
    private readonly KonnektorProgramm _p;

    public ArbeitsplatzTests(KonnektorProgramm p)
    {
        _p = p;
        // Constructors cannot await, so the stub start is blocked on here, once for every test
        // instance.
        StartAsync().GetAwaiter().GetResult();
    }

    [Fact]
    public async Task ArbeitsplaetzeLesenZuordnenVerbindenUndEntfernen()
    {
        Assert.Null((await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", RiseTerminals), ("http", "https"), ("bezeichnung", "AP-K"))).Text("errormessage"));
        // The stub's credentials are used. The konkontexte text returned here is passed unchanged
        // to SetKontexte.
        var kontexte = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", "AP-K"), ("benutzer", KonnektorStandIn.Benutzer), ("passwort", Passwort));
        Assert.Null((await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", "AP-K"), ("kontexteString", kontexte.Text("konkontexte")))).Text("errormessage"));
        await using (var ctx = _p.Db.NewContext())
        {
            var mandant = await ctx.Mandant.FirstAsync();
            // The terminal is known to the program only through this row. Its SICCTName is the kt
            // value of every later request, and its subnet is tied to the first tenant.
            ctx.Boarding.Add(new Boarding { SICCTName = "KT-Empfang", MacAdresse = Mac, NetworkMacAdresse = Mac, IpAdresse = "127.0.0.21", Subnet = new Subnet { CIDR = "127.0.0.0/24", MandantId = mandant.MandantId } });
            await ctx.SaveChangesAsync();
        }

        var konnektor = await _p.PostJsonAsync("/KonnektorServices/ListWorkplacesForConnector", ("kon", "AP-K"));
        Assert.Null(konnektor.Text("errormessage"));
        Assert.Contains("AP1", konnektor.Text("content"));

        var terminal = await _p.PostJsonAsync("/KonnektorServices/ListWorkplacesForCardterminal", ("kt", "KT-Empfang"));
        Assert.Null(terminal.Text("errormessage"));
        Assert.Contains("AP-K", terminal.Text("content"));

        // Doubled braces in the interpolated string give literal JSON braces. The list holds one
        // workplace, AP1 in Mandant1, with this terminal as its only local terminal.
        var zuordnen = await _p.PostJsonAsync("/KonnektorServices/AssociateWorkplacesToKt", ("kt", "KT-Empfang"), ("kon", "AP-K"),
            ("workplacesString", $"[{{\"mandantid\":\"Mandant1\",\"workplaceid\":\"AP1\",\"lokalkts\":[\"{Mac}\"],\"entferntkts\":[],\"rpinkts\":[]}}]"));
        Assert.Null(zuordnen.Text("errormessage"));
        var alle = await _p.PostJsonAsync("/KonnektorServices/AssociateKtsToWorkplaces", ("kon", "AP-K"),
            ("workplacesString", $"[{{\"mandantid\":\"Mandant1\",\"workplaceid\":\"AP1\",\"lokalkts\":[\"{Mac}\"],\"entferntkts\":[],\"rpinkts\":[]}}]"));
        Assert.Null(alle.Text("errormessage"));

        var gepairt = await _p.PostJsonAsync("/KonnektorServices/PairingWithKonnektor", ("kt", "KT-Empfang"), ("kon", "AP-K"), ("remote", "false"));
        Assert.Contains("erfolgreich gepairt", gepairt.Text("message"));
        // Pairing writes the connector's name into the terminal's Boarding row.
        await using (var ctx = _p.Db.NewContext())
            Assert.Equal("AP-K", (await ctx.Boarding.SingleAsync(b => b.SICCTName == "KT-Empfang")).Konnektor);

        // Connect and delete run on the paired terminal, so they must come after the pairing.
        var verbinden = await _p.PostJsonAsync("/KonnektorServices/ConnectWithKonnektor", ("kt", "KT-Empfang"), ("kon", "AP-K"));
        Assert.Null(verbinden.Text("errormessage"));
        var entfernen = await _p.PostJsonAsync("/KonnektorServices/DeleteFromKonnektor", ("kt", "KT-Empfang"), ("kon", "AP-K"));
        Assert.Null(entfernen.Text("errormessage"));
    }

    [Fact]
    public async Task ArbeitsplatzzuordnungMeldetFehlgeschlageneAnmeldung()
    {
        Assert.Null((await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", KoCo), ("http", "https"), ("bezeichnung", "AP-Anmeldung"))).Text("errormessage"));
        // The result is not checked, because this call only needs to store the credentials before
        // the password is overwritten.
        await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", "AP-Anmeldung"), ("benutzer", KonnektorStandIn.Benutzer), ("passwort", Passwort));
        await using (var ctx = _p.Db.NewContext())
            await ctx.Konnektor.Where(k => k.Bezeichnung == "AP-Anmeldung").ExecuteUpdateAsync(k => k.SetProperty(x => x.Passwort, "falsch"));

        // An empty workplace list is enough, since the login fails before any assignment happens.
        var alle = await _p.PostJsonAsync("/KonnektorServices/AssociateKtsToWorkplaces", ("kon", "AP-Anmeldung"), ("workplacesString", "[]"));
        Assert.Contains("Anmeldung", alle.Text("errormessage"));
    }
}
