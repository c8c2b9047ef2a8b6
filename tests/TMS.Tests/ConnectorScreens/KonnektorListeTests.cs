using System.Net;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;

namespace TMS.Tests.ConnectorScreens;

/// <summary>Jobs 1 and 11: connector list (selection stores, extra info, rename, polling switch) and connector groups.</summary>
public class KonnektorListeTests : IClassFixture<KonnektorProgramm>
{
    private readonly KonnektorProgramm _p;

    public KonnektorListeTests(KonnektorProgramm p) => _p = p;

    /// <summary>
    /// Inserts a connector and returns it after SaveChangesAsync, so KonnektorId holds the
    /// generated key that the group calls send.
    /// </summary>
    private async Task<Konnektor> NeuerKonnektorAsync(string bezeichnung)
    {
        await using var ctx = _p.Db.NewContext();
        var k = new Konnektor { Bezeichnung = bezeichnung, Konnektorname = "KN-" + bezeichnung, IPAddress = "127.0.0.9", HttpSDS = "http" };
        ctx.Konnektor.Add(k);
        await ctx.SaveChangesAsync();
        return k;
    }

    [Fact]
    public async Task ListeBleibtOhneLizenzGesperrtAuswahlspeicherZusatzinfoUndUmbenennenArbeiten()
    {
        await NeuerKonnektorAsync("L1");
        await NeuerKonnektorAsync("L2");

        var index = await _p.Client.GetAsync("/Konnektor/Index");
        // The list page itself answers with a redirect to the root, while the JSON endpoints below
        // still work.
        Assert.Equal(HttpStatusCode.Redirect, index.StatusCode);
        Assert.Equal("/", index.Headers.Location!.ToString());

        var neu = await _p.PostJsonAsync("/Konnektor/AddMarkstore", ("Markstore", "S1"), ("Konnektoren", "L1"));
        // Creating store S1 with L1 returns the store dropdown HTML with S1 selected.
        Assert.Contains("<option selected>S1</option>", neu.Text("select"));
        await _p.PostJsonAsync("/Konnektor/AddMarkToMarkstore", ("Markstore", "S1"), ("Konnektoren", "L2"));
        await using (var ctx = _p.Db.NewContext())
            Assert.Equal(2, await ctx.KonnektorMark.CountAsync(m => m.MarkName == "S1" && m.Benutzer == "Admin"));
        await _p.PostJsonAsync("/Konnektor/MarkToMarkstore", ("Markstore", "S1"), ("Konnektoren", "L2"));
        // MarkToMarkstore sets the members, leaving only L2 in S1.
        await using (var ctx = _p.Db.NewContext())
            Assert.Equal(new[] { "L2" }, await ctx.KonnektorMark.Where(m => m.MarkName == "S1").Select(m => m.Konnektor!.Bezeichnung).ToArrayAsync());
        var weg = await _p.PostJsonAsync("/Konnektor/RemoveMarkstore", ("Markstore", "S1"));
        Assert.DoesNotContain("S1", weg.Text("select"));

        // Additional info is sent as one pipe-separated dataset of three fields; the list shown
        // afterwards must contain the value Haus 3.
        await _p.PostJsonAsync("/Konnektor/SubmitAddInfoList", ("Konnektor", "L1"), ("datasets", "Standort|Haus 3|added"));
        var info = await _p.PostJsonAsync("/Konnektor/ShowZusatzInfoList", ("Konnektor", "L1"));
        Assert.Contains("Haus 3", info.Text("content"));

        var umbenannt = await _p.PostJsonAsync("/Konnektor/AendereKonnektorBezeichnung", ("konnektor", "L1"), ("bezeichnung", "L1neu"));
        Assert.Equal("true", umbenannt.Text("success"));
        // Renaming to a Bezeichnung that another connector already has answers success false.
        var doppelt = await _p.PostJsonAsync("/Konnektor/AendereKonnektorBezeichnung", ("konnektor", "L1neu"), ("bezeichnung", "L2"));
        Assert.Equal("false", doppelt.Text("success"));
    }

    [Fact]
    public async Task StatusabfrageWirdUeberDasVorzeichenAusUndEingeschaltet()
    {
        await using (var ctx = _p.Db.NewContext())
        {
            // Ohne Lizenz legt die Hintergrundschleife den Parameter nicht an; hier steht er in den Daten.
            await TerminalManagementsystem.Data.Parameters.GetParameter(ctx, "KonnektorProveInterval", "300", "300");
        }
        // Switch false must leave the interval starting with a minus sign, and Switch true must
        // remove it, as with 300 and -300; only the sign is checked.
        await _p.PostAsync("/Konnektor/Service", ("Switch", "false"));
        await using (var ctx = _p.Db.NewContext())
            Assert.StartsWith("-", (await ctx.Parameter.SingleAsync(p => p.Parametername == "KonnektorProveInterval")).Parameterwert);
        await _p.PostAsync("/Konnektor/Service", ("Switch", "true"));
        await using (var ctx = _p.Db.NewContext())
            Assert.False((await ctx.Parameter.SingleAsync(p => p.Parametername == "KonnektorProveInterval")).Parameterwert!.StartsWith("-"));
    }

    [Fact]
    public async Task GruppeAnlegenFuellenUmbenennenUndLoeschen()
    {
        var k = await NeuerKonnektorAsync("G1");
        Assert.Equal(HttpStatusCode.Redirect, (await _p.PostAsync("/Konnektorgruppe/Create", ("Gruppenname", "Praxis"), ("Beschreibung", "alt"))).StatusCode);

        // anzahlkonnektoren is the group's connector count as text, 1 after the first add.
        var dazu = await _p.PostJsonAsync("/Konnektorgruppe/AddKonnektor", ("Gruppenname", "Praxis"), ("konnektorId", k.KonnektorId.ToString()));
        Assert.Equal("1", dazu.Text("anzahlkonnektoren"));
        // Adding the same connector a second time answers success False, compared ignoring case.
        var nochmal = await _p.PostJsonAsync("/Konnektorgruppe/AddKonnektor", ("Gruppenname", "Praxis"), ("konnektorId", k.KonnektorId.ToString()));
        Assert.Equal("False", nochmal.Text("success"), ignoreCase: true);

        // Renaming a group sends the old and new name and the old and new description together.
        var geaendert = await _p.PostJsonAsync("/Konnektorgruppe/ChangeGroupName", ("oldGroupName", "Praxis"), ("newGroupName", "Praxis2"), ("oldDescription", "alt"), ("newDescription", "neu"));
        Assert.Equal("True", geaendert.Text("success"), ignoreCase: true);

        // Removing the connector from the renamed group drops the count to 0.
        var entfernt = await _p.PostJsonAsync("/Konnektorgruppe/DeleteKonnektor", ("gruppenname", "Praxis2"), ("konnektorId", k.KonnektorId.ToString()));
        Assert.Equal("0", entfernt.Text("anzahlkonnektoren"));

        Assert.Contains("Praxis2", await _p.Client.GetStringAsync("/Konnektorgruppe/DisplayDelGroup?gruppenname=Praxis2"));
        await _p.PostAsync("/Konnektorgruppe/DelGroup", ("gruppenname", "Praxis2"));
        await using var ctx = _p.Db.NewContext();
        Assert.False(await ctx.Gruppe.AnyAsync(g => g.Gruppenname == "Praxis2"));
    }

    /// <summary>A removal without connector id used to throw on int.Parse(null) before its own check.</summary>
    [Fact]
    public async Task KonnektorEntfernenOhneIdIstKeinFehler()
    {
        // Only gruppenname is sent, no konnektorId; the answer must still be 200.
        var antwort = await _p.PostAsync("/Konnektorgruppe/DeleteKonnektor", ("gruppenname", "Irgendeine"));
        Assert.Equal(HttpStatusCode.OK, antwort.StatusCode);
    }
}
