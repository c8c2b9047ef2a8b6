using System.Net;
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using static TMS.Tests.ConnectorScreens.KonnektorStandIn;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// Jobs 2, 3 and 5 against the connector stand-in: discover, create and refresh a connector, its
/// details; contexts (local list, SOAP check, CSV import); client systems, certificates, export and
/// delete. One program, the tests of the class run one after the other.
/// </summary>
[Collection("Konnektor-Stand-in")]
public class KonnektorAnlegenTests : IClassFixture<KonnektorProgramm>
{
    private readonly KonnektorProgramm _p;

    public KonnektorAnlegenTests(KonnektorProgramm p)
    {
        _p = p;
        StartAsync().GetAwaiter().GetResult();
    }

    private async Task AnlegenAsync(string bezeichnung, string ip)
    {
        var neu = await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", ip), ("http", "https"), ("bezeichnung", bezeichnung));
        Assert.Null(neu.Text("errormessage"));
    }

    [Fact]
    public async Task SuchenAnlegenAktualisierenUndDetails()
    {
        var gefunden = await _p.PostJsonAsync("/Konnektor/ProofKonnektor", ("ipAddress", Secunet), ("http", "https"));
        Assert.Null(gefunden.Text("errormessage"));
        Assert.Contains("Konnektor S", gefunden.Text("message"));

        await AnlegenAsync("Praxis-S", Secunet);
        // A second create under an existing Bezeichnung must be refused, even with the same
        // address.
        var doppelt = await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", Secunet), ("http", "https"), ("bezeichnung", "Praxis-S"));
        Assert.NotNull(doppelt.Text("errormessage"));
        await using (var ctx = _p.Db.NewContext())
        {
            var k = await ctx.Konnektor.SingleAsync(x => x.Bezeichnung == "Praxis-S");
            // Creation stores the vendor id and the service versions read from the connector;
            // 8.1.2 must be among the stored versions.
            Assert.Equal("SECUN", (await ctx.KonnektorProduktInfo.SingleAsync(x => x.KonnektorId == k.KonnektorId)).ProductVendorID);
            Assert.True(await ctx.KonnektorServiceVersion.AnyAsync(v => v.KonnektorServiceInfo!.KonnektorId == k.KonnektorId && v.Version == "8.1.2"));
        }

        var aktuell = await _p.PostJsonAsync("/Konnektor/ProofandUpdateKonnektor", ("bezeichnung", "Praxis-S"));
        Assert.Equal("true", aktuell.Text("onlinestatus"), ignoreCase: true);
        var details = await _p.PostJsonAsync("/Konnektor/DetailsKonnektor", ("bezeichnung", "Praxis-S"));
        Assert.Contains("Praxis-S", details.Text("details"));
        var zustand = await _p.PostJsonAsync("/Konnektor/ShowBetriebszustand", ("bezeichnung", "Praxis-S"));
        // Passes when there is no errormessage or when it holds no Exception text; any other error
        // reported here is tolerated.
        Assert.Null(zustand.Text("errormessage") is { } e && e.Contains("Exception") ? e : null);

        // Die Suche pingt alle Adressen des Subnetzes (Network.getIpList) und liest ihr connector.sds.
        var suche = await _p.PostJsonAsync("/Konnektor/SearchKonnektor", ("http", "https"), ("subnet", Secunet[..Secunet.LastIndexOf('.')] + ".0/29"));
        Assert.Contains(KoCo, suche.Text("content"));
        // TakeKonnektoren creates connectors from the addresses that the search listed.
        var uebernommen = await _p.PostJsonAsync("/Konnektor/TakeKonnektoren", ("http", "https"), ("ipAddresses", KoCo));
        Assert.Contains("Konnektor K", uebernommen.Text("message"));

        var unbekannt = await _p.PostJsonAsync("/Konnektor/ProofandUpdateKonnektor", ("bezeichnung", "gibt es nicht"));
        Assert.Contains("nicht gefunden", unbekannt.Text("message"));
    }

    [Fact]
    public async Task KontextePruefenSpeichernUndImportieren()
    {
        await AnlegenAsync("Praxis-K", Secunet);

        var gut = await _p.PostJsonAsync("/Konnektor/ProofKontext", ("bezeichnung", "Praxis-K"), ("MandantId", "Mandant1"), ("ClientsystemId", "CS1"), ("WorkplaceId", "AP1"));
        Assert.Contains("erfolgreich geprüft", gut.Text("message"));
        var schlecht = await _p.PostJsonAsync("/Konnektor/ProofKontext", ("bezeichnung", "Praxis-K"), ("MandantId", "Mandant1"), ("ClientsystemId", "CS1"), ("WorkplaceId", "FALSCH"));
        // A failed check may come back as message or as errormessage; whichever is set must not
        // claim success.
        Assert.DoesNotContain("erfolgreich", schlecht.Text("message") ?? schlecht.Text("errormessage"));

        var gespeichert = await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", "Praxis-K"),
            ("kontexteString", "[{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP1\"},{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP2\"}]"));
        Assert.Null(gespeichert.Text("errormessage"));
        var gelesen = await _p.PostJsonAsync("/Konnektor/GetKontexte", ("bezeichnung", "Praxis-K"));
        // GetKontexte reports the stored number as a string, here 2 for the two triples just sent.
        Assert.Equal("2", gelesen.Text("count"));
        var doppelt = await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", "Praxis-K"),
            ("kontexteString", "[{\"MandantId\":\"M\",\"ClientSystemId\":\"C\",\"WorkplaceId\":\"W\"},{\"MandantId\":\"M\",\"ClientSystemId\":\"C\",\"WorkplaceId\":\"W\"}]"));
        // Two identical triples in one list are refused with a duplicate message.
        Assert.Contains("doppelt", doppelt.Text("errormessage"));

        // The CSV has a full line, a line with an empty client-system field and a line with only
        // two fields; a count of 2 means the short line is not taken, and the content must show
        // N/A.
        var csv = new ByteArrayContent("Mandant1;CS1;AP1\nMandant1;;AP3\nzu;wenig\n"u8.ToArray());
        csv.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
        var form = new MultipartFormDataContent { { csv, "file", "kontexte.csv" } };
        var import = System.Text.Json.JsonDocument.Parse(await (await _p.Client.PostAsync("/Konnektor/ImportKontexte", form)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("2", import.Text("count"));
        Assert.Contains("N/A", import.Text("content"));
    }

    [Fact]
    public async Task ClientsystemZertifikateExportUndLoeschen()
    {
        await AnlegenAsync("Praxis-Z", Rise);
        await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", "Praxis-Z"), ("kontexteString", "[{\"MandantId\":\"Mandant1\",\"ClientSystemId\":\"CS1\",\"WorkplaceId\":\"AP1\"}]"));

        var konCert = await _p.PostJsonAsync("/Konnektor/FetchConnectorCertificate", ("bezeichnung", "Praxis-Z"));
        Assert.Null(konCert.Text("errormessage"));
        Assert.Contains("Konnektor-Stand-in", konCert.Text("concertIssuer"));
        // Wie die Seite: das Konnektorzertifikat geht mit der Verbindung mit und bleibt.
        var verbindung = await _p.PostJsonAsync("/Konnektor/StoreClientsystemConnection", ("bezeichnung", "Praxis-Z"), ("clientsystemid", "CS1"), ("username", "cs-user"), ("password", "cs-pass"), ("concertificate", konCert.Text("concert")));
        Assert.Contains("Konnektorzertifikat zum Konnektor \"Praxis-Z\" wurde nicht geändert", verbindung.Text("message"));
        var cs = await _p.PostJsonAsync("/Konnektor/GetClientsysteme", ("bezeichnung", "Praxis-Z"), ("clientsystemid", "CS1"));
        Assert.Equal("cs-user", cs.Text("username"));
        // The stored connection keeps the user and exactly the connector certificate text that was
        // fetched.
        Assert.Equal(konCert.Text("concert"), cs.Text("concert"));
        var certDetails = await _p.PostJsonAsync("/Konnektor/KonnektorCertDetails", ("konnektorCert", konCert.Text("concert")));
        Assert.Contains("Konnektor-Stand-in", certDetails.ToString());
        var download = await _p.PostAsync("/Konnektor/DownloadKonnektorCert", ("bezeichnung", "Praxis-Z"), ("konnektorCert", konCert.Text("concert")));
        Assert.Equal(HttpStatusCode.OK, download.StatusCode);

        // Export answers with a ZIP of exactly one CSV entry, in which the connector's line starts
        // with its Bezeichnung and a semicolon.
        var export = await _p.PostAsync("/Konnektor/Export");
        using (var zip = new System.IO.Compression.ZipArchive(await export.Content.ReadAsStreamAsync()))
        using (var csv = new StreamReader(zip.Entries.Single().Open()))
            Assert.Contains("Praxis-Z;", await csv.ReadToEndAsync());

        var weg = await _p.PostJsonAsync("/Konnektor/DeleteKonnektor", ("bezeichnungen", "Praxis-Z"));
        Assert.Null(weg.Text("errormessage"));
        await using var ctx = _p.Db.NewContext();
        Assert.False(await ctx.Konnektor.AnyAsync(k => k.Bezeichnung == "Praxis-Z"));
        // Deleting the connector also removes its client connection, found here by its user name.
        Assert.False(await ctx.KonnektorClientConnection.AnyAsync(c => c.ClientUser == "cs-user"));
    }
}
