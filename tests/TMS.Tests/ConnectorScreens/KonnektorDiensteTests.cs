/*
 * Covers the device services that the program calls on a connector through its login: contexts
 * written to the device with a discrepancy check, client certificates, SMC-B tenant assignment on
 * two dialects, and reboot. It also covers backup download with a verify-then-apply restore, and
 * routing table load and submit. Every test first creates a connector with stored credentials and
 * mirrors the device's contexts. Later calls that pass only the connector name or id then work
 * from those stored credentials.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using static TMS.Tests.ConnectorScreens.KonnektorStandIn;

namespace TMS.Tests.ConnectorScreens;

/// <summary>Jobs 6 and 10 against the connector stand-in: device services, backup and restore, SMC-B tenants, routing table.</summary>
[Collection("Konnektor-Stand-in")]
public class KonnektorDiensteTests : IClassFixture<KonnektorProgramm>
{
    private readonly KonnektorProgramm _p;

    public KonnektorDiensteTests(KonnektorProgramm p)
    {
        _p = p;
        StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Returns the new KonnektorId for the endpoints that take konid; the Benutzer check shows that
    /// loading the contexts with credentials stored the user on the connector.
    /// </summary>
    private async Task<int> AnlegenMitZugangAsync(string bezeichnung, string ip)
    {
        var neu = await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", ip), ("http", "https"), ("bezeichnung", bezeichnung));
        Assert.Null(neu.Text("errormessage"));
        var kontexte = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", bezeichnung), ("benutzer", Benutzer), ("passwort", Passwort));
        Assert.Null(kontexte.Text("errormessage"));
        Assert.Contains("AP1", kontexte.Text("kontexte"));
        // Wie die Seite: die gelesenen Kontexte (mit den internen Ids des Konnektors) lokal übernehmen.
        Assert.Null((await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", bezeichnung), ("kontexteString", kontexte.Text("konkontexte")))).Text("errormessage"));
        await using var ctx = _p.Db.NewContext();
        var k = await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == bezeichnung);
        Assert.Equal(Benutzer, k.Benutzer);
        return k.KonnektorId;
    }

    [Fact]
    public async Task KontexteZertifikatSmcbMandantenUndNeustart()
    {
        var konid = await AnlegenMitZugangAsync("Dienst-S", Secunet);

        var falsch = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", "falsch"));
        // A wrong password must yield an errormessage.
        Assert.NotNull(falsch.Text("errormessage"));

        // Sends AP1 and AP9 with force so both land on the device; count is the number of contexts
        // written.
        var uebertragen = await _p.PostJsonAsync("/KonnektorServices/SetKonnektorKontexte", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", Passwort),
            ("kontexteString", "[{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP1\"},{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP9\"}]"), ("force", "true"));
        Assert.Null(uebertragen.Text("errormessage"));
        Assert.Equal("2", uebertragen.Text("count"));
        // Ein Kontext, den die Liste auslässt, geht erst nach der Bestätigung (force) vom Konnektor.
        const string nurAp1 = "[{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP1\"}]";
        var abweichung = await _p.PostJsonAsync("/KonnektorServices/SetKonnektorKontexte", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", Passwort), ("kontexteString", nurAp1));
        // Without force the reply names AP9 in discrepancy, the context that the shorter list
        // leaves out.
        Assert.Contains("AP9", abweichung.Text("discrepancy"));
        Assert.Null((await _p.PostJsonAsync("/KonnektorServices/SetKonnektorKontexte", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", Passwort), ("kontexteString", nurAp1), ("force", "true"))).Text("errormessage"));
        // Rereading the device confirms that the forced list removed AP9.
        Assert.DoesNotContain("AP9", (await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", Passwort))).Text("konkontexte"));

        var zertifikat = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorClientCert", ("bezeichnung", "Dienst-S"), ("benutzer", Benutzer), ("passwort", Passwort), ("clientsystemid", "CS1"));
        Assert.Null(zertifikat.Text("errormessage"));
        Assert.NotNull(zertifikat.Text("cert"));

        var smcbs = await _p.PostJsonAsync("/KonnektorServices/ShowSMCBsInKonnektor", ("kon", "Dienst-S"));
        Assert.Contains("80276883110000017222", smcbs.Text("content"));
        // Submitted as GET with mnds[0] so the tenants bind as an indexed list; the reply is read
        // as plain text.
        var zuordnen = await _p.Client.GetStringAsync($"/KonnektorServices/SMCBKonfigurationSubmit?konid={konid}&iccsn=80276883110000017222&mnds[0]=Mandant1&bezeichnung=SMCB");
        Assert.Contains("Mandant1", zuordnen);
        var mandanten = JsonDocument.Parse(await _p.Client.GetStringAsync($"/KonnektorServices/GetSMCBMandanten?konid={konid}&iccsn=80276883110000017222")).RootElement;
        Assert.Contains("Mandant1", mandanten.GetProperty("mnds").EnumerateArray().Select(m => m.GetString()));
        // A second connector at the KoCo address repeats the assignment, this time posted, to
        // cover the other dialect.
        var kocoId = await AnlegenMitZugangAsync("Dienst-K", KoCo);
        Assert.Null((await _p.PostJsonAsync($"/KonnektorServices/SMCBKonfigurationSubmit?konid={kocoId}&iccsn=80276883110000017222&mnds[0]=Mandant1&bezeichnung=SMCB")).Text("errormessage"));
        var kocoMandanten = JsonDocument.Parse(await _p.Client.GetStringAsync($"/KonnektorServices/GetSMCBMandanten?konid={kocoId}&iccsn=80276883110000017222")).RootElement;
        Assert.Contains("Mandant1", kocoMandanten.GetProperty("mnds").EnumerateArray().Select(m => m.GetString()));
        var liste = await _p.PostJsonAsync("/KonnektorServices/ShowKonnektorList");
        // The list HTML carries each connector in a data-kon attribute.
        Assert.Contains("data-kon=\"Dienst-S\"", liste.Text("content"));

        var neustart = await _p.PostJsonAsync("/KonnektorServices/RebootKonnektor", ("kon", "Dienst-S"));
        Assert.Null(neustart.Text("errormessage"));
    }

    [Fact]
    public async Task SicherungHerunterladenPruefenUndEinspielen()
    {
        await AnlegenMitZugangAsync("Dienst-R", Rise);

        var sicherung = await _p.Client.GetAsync("/KonnektorServices/GetConfig?kon=Dienst-R");
        Assert.Equal(HttpStatusCode.OK, sicherung.StatusCode);
        var zip = await sicherung.Content.ReadAsByteArrayAsync();
        using (var archiv = new ZipArchive(new MemoryStream(zip)))
            Assert.Contains(archiv.Entries, e => e.FullName.EndsWith(".password"));

        var datei = new ByteArrayContent(zip);
        datei.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        // The same ZIP goes back as the multipart file, with the connector name in the kon field;
        // canApply true means the upload may be applied.
        var pruefen = JsonDocument.Parse(await (await _p.Client.PostAsync("/KonnektorServices/RestoreConfigVerify",
            new MultipartFormDataContent { { datei, "file", "sicherung.zip" }, { new StringContent("Dienst-R"), "kon" } })).Content.ReadAsStringAsync()).RootElement;
        Assert.Null(pruefen.Text("errormessage"));
        Assert.Equal("true", pruefen.Text("canApply"), ignoreCase: true);

        // The terminal choice is scraped from the verify HTML: the text after restoreKtCheck"
        // value=" up to the next quote. Without a match, Groups[1].Value is an empty string and
        // kts is sent empty.
        var kt = System.Text.RegularExpressions.Regex.Match(pruefen.Text("content")!, "restoreKtCheck\" value=\"([^\"]+)").Groups[1].Value;
        // The ticket from the verify reply ties the apply step to that checked upload.
        var einspielen = await _p.PostJsonAsync("/KonnektorServices/RestoreConfigApply", ("kon", "Dienst-R"), ("ticket", pruefen.Text("ticket")), ("kts", kt));
        Assert.Null(einspielen.Text("errormessage"));
        // After apply, the status must report the device as reachable and operational.
        var status = await _p.PostJsonAsync("/KonnektorServices/RestoreConfigStatus", ("kon", "Dienst-R"));
        Assert.Equal("true", status.Text("erreichbar"), ignoreCase: true);
        Assert.Equal("true", status.Text("betriebsbereit"), ignoreCase: true);
    }

    [Fact]
    public async Task RoutingtabelleLadenPruefenUndUebernehmen()
    {
        await AnlegenMitZugangAsync("Dienst-Rt", Secunet);

        var geladen = await _p.PostJsonAsync("/KonnektorRoutingTable/Load", ("connectorName", "Dienst-Rt"));
        Assert.Contains("10.10.0.0/16", geladen.Text("content"));

        var ueberschneidung = await _p.PostJsonAsync("/KonnektorRoutingTable/SubmitRoutes", ("connectorName", "Dienst-Rt"),
            ("routesString", "[{\"network\":\"10.10.0.0/16\",\"nextHop\":\"192.168.1.1\"},{\"network\":\"10.10.1.0/24\",\"nextHop\":\"192.168.1.2\"}]"));
        Assert.Contains("überschneiden", ueberschneidung.Text("errormessage"));
        // A single non-overlapping route is accepted and shows up when the table is loaded again.
        var uebernommen = await _p.PostJsonAsync("/KonnektorRoutingTable/SubmitRoutes", ("connectorName", "Dienst-Rt"),
            ("routesString", "[{\"network\":\"10.20.0.0/16\",\"nextHop\":\"192.168.1.1\"}]"));
        Assert.Null(uebernommen.Text("errormessage"));
        Assert.Contains("10.20.0.0/16", (await _p.PostJsonAsync("/KonnektorRoutingTable/Load", ("connectorName", "Dienst-Rt"))).Text("content"));

        var eigen = await _p.PostJsonAsync("/KonnektorRoutingTable/IsOwnNetwork", ("connectorName", "Dienst-Rt"), ("network", "127.0.0.0/8"));
        Assert.Equal("true", eigen.Text("isOwnNetwork"), ignoreCase: true);
    }
}
