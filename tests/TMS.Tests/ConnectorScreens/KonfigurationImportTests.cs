using System.IO.Compression;
using System.Net.Http.Headers;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;
using Microsoft.EntityFrameworkCore;
using static TMS.Tests.ConnectorScreens.KonnektorStandIn;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// Job 4: the configuration export of one connector (its backup download) is imported step by
/// step into another one: contexts, client authentications (certificate upload), cards.
/// </summary>
[Collection("Konnektor-Stand-in")]
public class KonfigurationImportTests : IClassFixture<KonnektorProgramm>
{
    private readonly KonnektorProgramm _p;

    public KonfigurationImportTests(KonnektorProgramm p)
    {
        _p = p;
        StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The contexts string read from the device is passed unchanged to SetKontexte, so the load
    /// must come before the set. The create and set answers must carry no errormessage; Text gives
    /// null both when that property is missing and when it is JSON null.
    /// </summary>
    private async Task AnlegenAsync(string bezeichnung, string ip)
    {
        Assert.Null((await _p.PostJsonAsync("/Konnektor/CreateKonnektor", ("ipAddress", ip), ("http", "https"), ("bezeichnung", bezeichnung))).Text("errormessage"));
        var kontexte = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorKontexte", ("bezeichnung", bezeichnung), ("benutzer", Benutzer), ("passwort", Passwort));
        Assert.Null((await _p.PostJsonAsync("/Konnektor/SetKontexte", ("bezeichnung", bezeichnung), ("kontexteString", kontexte.Text("konkontexte")))).Text("errormessage"));
    }

    /// <summary>
    /// Sends the bytes as the multipart field "file" with the given file name. Unlike
    /// PostJsonAsync, it does not assert a success status, so an error answer is still parsed as
    /// JSON; the invalid-upload checks rely on this.
    /// </summary>
    private async Task<JsonElement> PostDateiAsync(string pfad, byte[] inhalt, string name)
    {
        var datei = new ByteArrayContent(inhalt);
        datei.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        var antwort = await _p.Client.PostAsync(pfad, new MultipartFormDataContent { { datei, "file", name } });
        return JsonDocument.Parse(await antwort.Content.ReadAsStringAsync()).RootElement;
    }

    [Fact]
    public async Task ExportEinesKonnektorsWirdInDenAnderenUebernommen()
    {
        // The source sits on the Secunet address and the target on the Rise address, so the import
        // goes across device types.
        await AnlegenAsync("Quelle", Secunet);
        await AnlegenAsync("Ziel", Rise);
        // Reads the certificate of client system CS1 from the source device and stores it as that
        // connector's client-system connection before the export is downloaded.
        var cert = await _p.PostJsonAsync("/KonnektorServices/LoadKonnektorClientCert", ("bezeichnung", "Quelle"), ("benutzer", Benutzer), ("passwort", Passwort), ("clientsystemid", "CS1"));
        Assert.Null(cert.Text("errormessage"));
        Assert.Null((await _p.PostJsonAsync("/Konnektor/StoreClientsystemConnection", ("bezeichnung", "Quelle"), ("clientsystemid", "CS1"), ("certificate", cert.Text("cert")))).Text("errormessage"));

        var zip = await _p.Client.GetByteArrayAsync("/KonnektorServices/GetConfig?kon=Quelle");
        byte[] json;
        using (var archiv = new ZipArchive(new MemoryStream(zip)))
        using (var ms = new MemoryStream())
        {
            // Single requires exactly one zip entry ending in ".json" and throws if there are none
            // or several.
            await archiv.Entries.Single(e => e.FullName.EndsWith(".json")).Open().CopyToAsync(ms);
            json = ms.ToArray();
        }

        var gelesen = await PostDateiAsync("/Konnektor/ImportKonfig", json, "export.json");
        Assert.Null(gelesen.Text("errormessage"));
        Assert.Contains("CS1", gelesen.Text("content"));

        // ktxt holds mandant, client system and workplace joined by colons. The check reads the
        // database through a fresh context and requires a stored context of "Ziel" with workplace
        // AP1.
        var kontexte = await _p.PostJsonAsync("/Konnektor/ImportKonfigKontexte", ("kon", "Ziel"), ("ktxt", "Mandant1:CS1:AP1"));
        Assert.Null(kontexte.Text("errormessage"));
        await using (var ctx = _p.Db.NewContext())
            Assert.True(await ctx.KonnektorKontext.AnyAsync(k => k.Konnektor!.Bezeichnung == "Ziel" && k.WorkplaceId == "AP1"));

        var auth = await _p.PostJsonAsync("/Konnektor/ImportKonfigAuthentifikationen", ("kon", "Ziel"), ("cs", "CS1"));
        Assert.Null(auth.Text("errormessage"));
        Assert.Contains("übertragen", auth.Text("message"));

        var karten = await _p.PostJsonAsync("/Konnektor/ImportKonfigKarten", ("kon", "Ziel"), ("ks", "80276883110000017222"));
        Assert.Null(karten.Text("errormessage"));

        // This runs last, after the valid backup has been read and used. Bytes that are not JSON
        // must give an errormessage.
        var falsch = await PostDateiAsync("/Konnektor/ImportKonfig", "kein json"u8.ToArray(), "export.json");
        Assert.NotNull(falsch.Text("errormessage"));
    }

    [Fact]
    public async Task KartenterminalImportOhneGeleseneSicherungGibtDieSperreFrei()
    {
        Assert.NotNull((await PostDateiAsync("/Konnektor/ImportKonfig", "kein json"u8.ToArray(), "export.json")).Text("errormessage"));
        // Zweimal: ein Aufruf, der die Sperre behielte, ließe den zweiten ewig warten.
        for (int i = 0; i < 2; i++)
        {
            // WaitAsync turns a call that never returns into a TimeoutException after 30 seconds,
            // so the test fails instead of hanging. Each of the two answers must have "wg" false.
            var antwort = await _p.PostJsonAsync("/Konnektor/ImportKonfigKartenterminal", ("kon", "Ziel"), ("kt", "00:1B:B5:00:00:01")).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.False(antwort.GetProperty("wg").GetBoolean());
        }
    }

    /// <summary>The SMC-B of a mandant without workplaces or contexts is in the export as well (Rise and Secunet).</summary>
    [Fact]
    public async Task ExportEnthaeltKartenEinesMandantenOhneArbeitsplatz()
    {
        const string Iccsn = "80276883110000017555";
        var konnektor = (string ip) => new Konnektor { IPAddress = ip, Benutzer = Benutzer, Passwort = Passwort };
        // Deserializes an export and returns the one card whose Icssn matches. Single fails if the
        // card is missing or appears twice.
        static KonnektorKartenExport Karte(byte[] json) => JsonSerializer.Deserialize<KonnektorExport>(json)!.Karten.Single(k => k.Icssn == Iccsn);

        var rise = new RiseConnector.CAPIControllers.CAPIBibliothekRise(Rise, null);
        rise.CreateClient(10000);
        Assert.True(await rise.Login(Benutzer, Passwort));
        Assert.True(await rise.AskForInfoModel());
        // The serialized snapshot serves two uses. Deserializing it gives an independent copy to
        // edit, and the finally block stores the snapshot again to put the device back.
        var vorher = JsonSerializer.Serialize(rise.getInfoModel());
        var modell = JsonSerializer.Deserialize<RiseConnector.APIModel.CAPIJsonRiseInfomodell>(vorher)!;
        // Mandant2 has only a managed SMB with the ICCSN. Every other list is empty, so it has no
        // workplace, client system or terminal.
        modell.mandants.Add(new RiseConnector.APIModel.CAPIJsonRiseMandant { mandantId = "Mandant2", cardTerminalIds = new(), clientSystemIds = new(), workplaceIds = new(), clientSystemWorkplaces = new(), managedSmbIccns = new() { Iccsn }, remotePinCardTerminals = new() });
        Assert.True(await rise.StoreInfoModel(modell));
        try
        {
            // The static export is called directly with the unsaved Konnektor built above. The
            // card must list exactly Mandant2.
            var (json, fehler) = await TerminalManagementsystem.Controllers.KonnektorServicesController.ExportDataRiseKonnektor(konnektor(Rise), new());
            Assert.Null(fehler);
            Assert.Equal(new[] { "Mandant2" }, Karte(json).MandantIds);
        }
        finally
        {
            Assert.True(await rise.StoreInfoModel(JsonSerializer.Deserialize<RiseConnector.APIModel.CAPIJsonRiseInfomodell>(vorher)!));
        }

        var secunet = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(Secunet);
        secunet.CreateClient(10000);
        Assert.True(await secunet.BenutzerAnmelden(Benutzer, Passwort));
        Assert.True(await secunet.MandantAnlegen(new APISecunetConnector.APIModel.CAPIMandant { mandantId = "Mandant2", assignedCardTerminalInternalIds = new(), managedSmbs = new() { new() { iccsn = Iccsn } }, remotePinCardTerminals = new() }));
        try
        {
            await using var ctx = _p.Db.NewContext();
            // This export is an instance method, so a controller is built over a fresh database
            // context.
            var (json, fehler) = await new TerminalManagementsystem.Controllers.KonnektorServicesController(ctx, null!).ExportDataSecunetKonnektor(konnektor(Secunet), new());
            Assert.Null(fehler);
            Assert.Equal(new[] { "Mandant2" }, Karte(json).MandantIds);
        }
        finally
        {
            // The mandants are read again first, so that GetMandanten holds Mandant2 and its
            // internalId for the delete.
            Assert.True(await secunet.MandantenLesen());
            Assert.True(await secunet.MandantLoeschen(secunet.GetMandanten().Single(m => m.mandantId == "Mandant2").internalId));
        }
    }
}
