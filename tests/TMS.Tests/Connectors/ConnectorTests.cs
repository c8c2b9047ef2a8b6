using System.Globalization;
using APISecunetConnector.APIModel;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.KonnektorRouting;
using KMMS.Connected_Services;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.EntityFrameworkCore;
using RiseConnector.APIModel;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using TMS.Tests.Support;
using static TMS.Tests.Connectors.ConnectorStandIn;

namespace TMS.Tests.Connectors;

/// <summary>
/// The connector client libraries, SOAP wrappers and routing services against the connector
/// stand-in, used the way the program's controllers use them. One class: the tests share the
/// stand-in's state and run one after the other.
/// </summary>
public class ConnectorTests
{
    public ConnectorTests() => StartAsync().GetAwaiter().GetResult();

    [Fact]
    public async Task SecunetSessionAndInfomodelRoundTrip()
    {
        var refused = new CAPIBibliothekSecunet(Secunet);
        refused.CreateClient();
        // A wrong password gives false, and the reason phrase must contain "401".
        Assert.False(await refused.BenutzerAnmelden(User, "falsch"));
        Assert.Contains("401", refused.GetReasonPhrase(true));

        // An expired password: login answers 403, the flag is set; a login with the new password changes it.
        var expired = new CAPIBibliothekSecunet(Secunet);
        expired.CreateClient();
        // User "neu" logs in with its start password, but the password-change flag is set. A login
        // with a third argument, the new password, then succeeds, and ChangePassword changes it
        // once more.
        Assert.True(await expired.BenutzerAnmelden("neu", "Start1234!"));
        Assert.True(expired.getPasswordChange());
        Assert.True(await expired.BenutzerAnmelden("neu", "Start1234!", "Geaendert1!"));
        Assert.True(await expired.ChangePassword("Geaendert1!", "Geaendert2!"));

        var capi = new CAPIBibliothekSecunet(Secunet);
        capi.CreateClient();
        Assert.True(await capi.BenutzerAnmelden(User, Password));
        Assert.True(await capi.MandantAnlegen(new CAPIMandant { mandantId = "M-Secunet" }));
        Assert.True(await capi.ClientsystemAnlegen(new CAPIClientsystem { clientSystemId = "CS-Secunet" }));
        Assert.True(await capi.ArbeitsplatzAnlegen(new CAPIArbeitsplatz { arbeitsplatzId = "AP-Secunet" }));
        Assert.True(await capi.InfomodellLesen());
        var model = capi.GetInfomodell();
        // The list to submit starts with every context already in the model. The mapping built
        // from the internal ids of the three objects just created is then added.
        var contexts = model.aufrufkontexte.Select(a => new CAPIAufrufkontextMappingBackup { mandantInternalId = a.mandantInternalId, clientSystemInternalId = a.clientSystemInternalId, arbeitsplatzInternalId = a.arbeitsplatzInternalId }).ToList();
        contexts.Add(new CAPIAufrufkontextMappingBackup
        {
            mandantInternalId = model.mandanten.Single(m => m.mandantId == "M-Secunet").internalId,
            clientSystemInternalId = model.clientSystems.Single(c => c.clientSystemId == "CS-Secunet").internalId,
            arbeitsplatzInternalId = model.arbeitsplaetze.Single(a => a.arbeitsplatzId == "AP-Secunet").internalId
        });
        Assert.True(await capi.AufrufkontexteAktualisieren(contexts));

        // Reading the mapping back gives readable ids, and the new triple must be among them.
        Assert.True(await capi.AufrufkontexteLesen());
        Assert.Contains(capi.GetAufrufkontexteMapping()!, a => a.mandantId == "M-Secunet" && a.clientSystemId == "CS-Secunet" && a.arbeitsplatzId == "AP-Secunet");
        Assert.True(await capi.KartenterminalLesen());
        Assert.Single(capi.GetKartenterminals()!);
        Assert.True(await capi.KartenLesen());
        Assert.Contains(capi.GetKartenListe(), k => k.type == "SMCB");
    }

    [Fact]
    public async Task RiseSessionAndInfomodelRoundTrip()
    {
        var refused = new CAPIBibliothekRise(Rise);
        refused.CreateClient();
        Assert.False(await refused.Login(User, "falsch"));

        var expired = new CAPIBibliothekRise(Rise);
        expired.CreateClient();
        Assert.True(await expired.Login("neu", "Start1234!"));
        Assert.True(expired.getPasswordChange());
        // Here ChangePassword takes the old and the new password. After a new login with the new
        // password, the change flag is false.
        Assert.True(await expired.ChangePassword("Start1234!", "Geaendert1!"));
        Assert.True(await expired.Login("neu", "Geaendert1!"));
        Assert.False(expired.getPasswordChange());

        var capi = new CAPIBibliothekRise(Rise);
        capi.CreateClient();
        Assert.True(await capi.Login(User, Password));
        Assert.True(await capi.AskForInfoModel());
        var model = capi.getInfoModel();
        // The first terminal's ctId is used both for the new workplace and for the new mandant.
        var ctId = model.cardTerminals.First().ctId;
        model.clientSystems.Add(new CAPIJsonRiseClientSystem { clientSystemId = "CS-Rise", authProperties = new() });
        model.workplaces.Add(new CAPIJsonRiseWorkplace { workplaceId = "AP-Rise", localCardTerminalIds = new() { ctId }, remoteCardTerminalIds = new() });
        model.mandants.Add(new CAPIJsonRiseMandant
        {
            mandantId = "M-Rise", cardTerminalIds = new() { ctId }, clientSystemIds = new() { "CS-Rise" }, workplaceIds = new() { "AP-Rise" },
            clientSystemWorkplaces = new() { new CAPIJsonRiseClientSystemWorkplace { clientSystemId = "CS-Rise", workplaceId = "AP-Rise" } }
        });
        // The whole edited model is stored and then fetched again to confirm that the mandant has
        // the workplace pairing.
        Assert.True(await capi.StoreInfoModel(model));

        Assert.True(await capi.AskForInfoModel());
        Assert.Contains(capi.getInfoModel().mandants, m => m.mandantId == "M-Rise" && m.clientSystemWorkplaces.Any(c => c.workplaceId == "AP-Rise"));
        Assert.True(await capi.KartenterminalAbrufen());
        Assert.Contains(capi.getKartenterminals(), t => t.CTID == ctId);
        Assert.True(await capi.KartenAbrufen());
        Assert.Equal(3, capi.getKarten().Count);
    }

    [Fact]
    public async Task KoCoSessionAndInfomodelRoundTrip()
    {
        var refused = new CAPIBibliothekKoCo(KoCo);
        refused.CreateClient();
        Assert.False(await refused.Login(User, "falsch"));
        // A refused login's reason phrase must contain the German "credentials incorrect" text.
        Assert.Contains("Zugangsdaten nicht korrekt", refused.GetReasonPhrase());

        var expired = new CAPIBibliothekKoCo(KoCo);
        expired.CreateClient();
        Assert.True(await expired.Login("neu", "Start1234!"));
        Assert.True(expired.getPasswordChange());
        Assert.True(await expired.ChangePassword("Start1234!", "Geaendert1!"));

        var capi = new CAPIBibliothekKoCo(KoCo);
        capi.CreateClient();
        Assert.True(await capi.Login(User, Password));
        Assert.False(capi.getPasswordChange());
        Assert.True(await capi.AskForInfoModel());
        var model = capi.GetInfoModel();
        model.MANDANTEN.Add(new CAPIJsonKoCoMANDANTEN { ID = "M-KoCo" });
        model.CLIENTSYSTEME.Add(new CAPIJsonKoCoCLIENTSYSTEME { ID = "CS-KoCo" });
        model.ARBEITSPLAETZE.Add(new CAPIJsonKoCoARBEITSPLAETZE { ID = "AP-KoCo" });
        // CSAPS ties mandant, client system and workplace together by their ID values.
        model.CSAPS.Add(new CAPIJsonKoCoCSAPS { ID_M = "M-KoCo", ID_CS = "CS-KoCo", ID_AP = "AP-KoCo" });
        Assert.True(await capi.StoreInfoModel(model));
        // GetOkResponse gives the OK flag of the last answer, which is checked separately from the
        // method's return value.
        Assert.True(capi.GetOkResponse().OK);

        Assert.True(await capi.AskForInfoModel());
        Assert.Contains(capi.GetInfoModel().CSAPS, c => c.ID_M == "M-KoCo" && c.ID_AP == "AP-KoCo");
        Assert.True(await capi.KartenterminalAbrufen());
        // CONNECTED is compared as the string "true".
        Assert.Equal("true", capi.GetKartenterminals().Single().CONNECTED);
        Assert.True(await capi.KartenAbrufen());
        Assert.Contains(capi.GetKarten(), k => k.TYPE == "HBA");
    }

    /// <summary>A pairing that the KoCo connector refuses with OK=false (the terminal is only known, not assigned) is a failure with a message; once assigned, it pairs.</summary>
    [Fact]
    public async Task KoCoRefusedPairingIsNoSuccess()
    {
        var koco = new CAPIBibliothekKoCo(KoCo);
        koco.CreateClient();
        Assert.True(await koco.Login(User, Password));
        // The terminal is assigned by IP address, port, MAC address and name. Its CTID is found
        // afterwards by reading the terminals and matching on the IP address.
        Assert.True(await koco.KartenterminalZuweisen("127.0.0.99", 4742, "00:0D:F8:00:00:99", "kt-neu"));
        Assert.True(await koco.KartenterminalAbrufen());
        var ctId = koco.GetKartenterminals().Single(t => t.IP_ADRESS == "127.0.0.99").CTID;
        try
        {
            // Pairing while the terminal is only known must fail and leave a non-empty reason
            // phrase. After correlating it to ASSIGNED, pairing must succeed. The finally block
            // deletes the terminal whether or not the asserts pass.
            Assert.False(await koco.KartenterminalPairen(ctId));
            Assert.False(string.IsNullOrEmpty(koco.GetReasonPhrase(true)));
            Assert.True(await koco.KartenterminalKorrelieren(ctId, "ASSIGNED"));
            Assert.True(await koco.KartenterminalPairen(ctId));
        }
        finally
        {
            Assert.True(await koco.KartenterminalLoeschen(ctId));
        }
    }

    /// <summary>A planned update's schedule is a millisecond time stamp, as in the other update classes.</summary>
    [Fact]
    public void SecunetPlannedUpdateReadsMillisecondSchedule()
    {
        // The Web defaults match property names case-insensitively. The schedule must come out as
        // the same long value as in the JSON.
        var update = System.Text.Json.JsonSerializer.Deserialize<CAPIGeplantesUpdate>("{\"schedule\":1767225600000,\"updateId\":\"U-1\"}", new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web))!;
        Assert.Equal<long?>(1767225600000, update.schedule);
    }

    [Fact]
    public async Task StatusAndVpnConnectPerDialect()
    {
        var secunet = new CAPIBibliothekSecunet(Secunet);
        secunet.CreateClient();
        Assert.True(await secunet.BenutzerAnmelden(User, Password));
        Assert.True(await secunet.ConnectorStatusLesen());
        var status = secunet.GetConnectorStatus();
        Assert.True(status.vpnTiConnected);
        Assert.False(status.vpnSisConnected);
        Assert.NotEmpty(status.operatingStates);
        // The status shows TI connected and SIS not. The same two targets give false and true on
        // ConnectVPN.
        Assert.False(await secunet.ConnectVPN("SIS"));   // no SIS access on this connector
        Assert.True(await secunet.ConnectVPN("TI"));

        var rise = new CAPIBibliothekRise(Rise);
        rise.CreateClient();
        Assert.True(await rise.Login(User, Password));
        Assert.True(await rise.StatusCheck());
        Assert.Equal("up", rise.getKonnektorStatusCheck().vpnTiConnectionState);
        Assert.True(await rise.KonnektorOperationalStates());
        Assert.NotEmpty(rise.getKonnektorOperationalStates());
        // Here the target and the action go in a request object.
        Assert.True(await rise.ConnectVPN(new CAPIJsonRiseVPNConnect { targetVpn = "TI", requestedAction = "CONNECT" }));

        var koco = new CAPIBibliothekKoCo(KoCo);
        koco.CreateClient();
        Assert.True(await koco.Login(User, Password));
        // KoCo's ConnectVPN returns true for both targets. Only the answer's OK flag tells them
        // apart: true for TI and false for SIS.
        Assert.True(await koco.ConnectVPN("connectTI"));
        Assert.True(koco.GetOkResponse().OK);
        Assert.True(await koco.ConnectVPN("connectSIS"));
        Assert.False(koco.GetOkResponse().OK);
        // The operational-states call takes the current time in Unix milliseconds.
        Assert.True(await koco.StatusOperationsStates(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        Assert.NotEmpty(koco.getKonnektorOperationalStates());
    }

    private static async Task<(TmsDatabase, Konnektor)> DatabaseWithConnectorAsync(string ip, string vendor)
    {
        var db = await TmsDatabase.CreateAsync();
        await using var context = db.NewContext();
        var konnektor = new Konnektor { Bezeichnung = "K-" + vendor, Konnektorname = "K-" + vendor, IPAddress = ip, Benutzer = User, Passwort = Password, LANStatus = true, HttpSDS = "https" };
        context.Konnektor.Add(konnektor);
        await context.SaveChangesAsync();
        context.KonnektorProduktInfo.Add(new KonnektorProduktInfo { KonnektorId = konnektor.KonnektorId, ProductVendorID = vendor, ProductCode = "", ProductName = "", ProductType = "", ProductTypeVersion = "", ProductVendorName = "", ProductVersion = "" });
        await context.SaveChangesAsync();
        return (db, konnektor);
    }

    /// <summary>The routing table of each vendor read and replaced through the service as Program.cs registers it.</summary>
    [Theory]
    [InlineData("SECUN")]
    [InlineData("RISEG")]
    [InlineData("KOCOC")]
    [InlineData("EHEXP")]
    public async Task RoutingTableRoundTrip(string vendor)
    {
        // AddressOf maps every value other than the three named ones, here EHEXP, to the eHex
        // address.
        var (db, _) = await DatabaseWithConnectorAsync(AddressOf(vendor), vendor);
        await using (db)
        {
            await using var context = db.NewContext();
            // The resolver is given an API for each of the four vendors, in one array. In this
            // database only the product-info row of the single connector says which vendor it is.
            var apis = new IKonnektorRoutingApi[] { new SecunetKonnektorRoutingApi(context), new RiseKonnektorRoutingApi(context), new KoCoKonnektorRoutingApi(context), new EHexKonnektorRoutingApi(context) };
            var service = new KonnektorRoutingTableService(context, new KonnektorRoutingApiResolver(context, apis));

            var routes = await service.LoadAsync("K-" + vendor);
            Assert.NotNull(routes);
            // A route is appended to the loaded list, and the whole list is submitted. Reading it
            // again must show the new route.
            routes.Add(new KonnektorRoutingTableEntry { Network = "10.20.30.0/24", NextHop = "192.168.1.254" });
            await service.SubmitAsync("K-" + vendor, routes);

            var reread = await service.LoadAsync("K-" + vendor);
            Assert.Contains(reread, r => r.Network == "10.20.30.0/24" && r.NextHop == "192.168.1.254");

            // A network that cannot be parsed must end the submit with an
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.SubmitAsync("K-" + vendor, new() { new KonnektorRoutingTableEntry { Network = "kein-netz", NextHop = "1.2.3.4" } }));
        }
    }

    /// <summary>connector.sds stored, then GetPinStatus and VerifyPin through the stored CardService endpoint.</summary>
    [Fact]
    public async Task ServiceDirectoryThenPinStatusAndVerifyPin()
    {
        var (db, konnektor) = await DatabaseWithConnectorAsync(EHex, "EHEXP");
        await using (db)
        {
            await using var context = db.NewContext();
            var sds = new GetSDS(context, "connector.sds");
            // The service directory is fetched from the eHex address over https and stored, which
            // must answer "OK". The stored vendor id must still be EHEXP afterwards.
            Assert.Equal("OK", await sds.UpdateConnectorServices(await sds.Get(EHex, "https"), konnektor.KonnektorId));
            Assert.Equal("EHEXP", (await context.KonnektorProduktInfo.SingleAsync(p => p.KonnektorId == konnektor.KonnektorId)).ProductVendorID);
            var cardService = await context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo)
                .SingleAsync(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId && s.KonnektorServiceInfo.ServiceName == "CardService" && s.Version == "8.1.2");
            // Endpoint is used when present, otherwise EndpointTLS. Either way it must be an https
            // address on the eHex host.
            var endpoint = cardService.Endpoint ?? cardService.EndpointTLS;
            Assert.StartsWith($"https://{EHex}:", endpoint);

            var ctx = new CardService.ContextType { MandantId = "Mandant1", ClientSystemId = "CS1", WorkplaceId = "AP1" };
            var before = await new PINStatus(context).PinStatus(endpoint, new CardService.GetPinStatus { Context = ctx, CardHandle = "SMCB-1", PinTyp = "PIN.SMC" });
            Assert.Null(before.Status.Error);
            Assert.Equal("VERIFIABLE", before.PinStatus.ToString());

            var verify = await new OperatePIN(context).VerifyPin(endpoint, new CardService.VerifyPin { Context = ctx, CardHandle = "SMCB-1", PinTyp = "PIN.SMC" }, null, null, null, null, 10000);
            Assert.Equal("OK", verify.PinResult.ToString());

            var after = await new PINStatus(context).PinStatus(endpoint, new CardService.GetPinStatus { Context = ctx, CardHandle = "SMCB-1", PinTyp = "PIN.SMC" });
            Assert.Equal("VERIFIED", after.PinStatus.ToString());

            // A blocked PIN is not verified; an unknown context is answered with an error trace.
            var blocked = await new OperatePIN(context).VerifyPin(endpoint, new CardService.VerifyPin { Context = ctx, CardHandle = "HBA-1", PinTyp = "PIN.QES" }, null, null, null, null, 10000);
            // The QES PIN of HBA-1 is reported as WASBLOCKED and is not verified.
            Assert.Equal("WASBLOCKED", blocked.PinResult.ToString());
            // Mandant "X" is unknown, so the answer's error trace holds a single entry whose text
            // contains 4004.
            var unknown = await new PINStatus(context).PinStatus(endpoint, new CardService.GetPinStatus { Context = new CardService.ContextType { MandantId = "X", ClientSystemId = "CS1", WorkplaceId = "AP1" }, CardHandle = "SMCB-1", PinTyp = "PIN.SMC" });
            Assert.Contains("4004", unknown.Status.Error.Trace.Single().ErrorText);
        }
    }

    /// <summary>EventService and CertificateService through the wrappers, stored as the background job stores them.</summary>
    [Fact]
    public async Task CardTerminalsCardsAndResourceInformationStored()
    {
        var (db, konnektor) = await DatabaseWithConnectorAsync(EHex, "EHEXP");
        await using (db)
        {
            await using var context = db.NewContext();
            var sds = new GetSDS(context, "connector.sds");
            await sds.UpdateConnectorServices(await sds.Get(EHex, "https"), konnektor.KonnektorId);
            // Takes the EndpointTLS of the first stored version of the named service, with no
            // version filter, unlike the CardService lookup above.
            string Endpoint(string service) => context.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo)
                .Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId && s.KonnektorServiceInfo.ServiceName == service).Select(s => s.EndpointTLS).First()!;
            var kontext = new KonnektorKontext { KonnektorId = konnektor.KonnektorId, MandantId = "Mandant1", ClientSystemId = "CS1", WorkplaceId = "AP1" };
            context.KonnektorKontext.Add(kontext);
            // The context is saved first, because its generated id is what the terminals and cards
            // are stored under.
            await context.SaveChangesAsync();

            var ectx = new EventService.ContextType { MandantId = "Mandant1", ClientSystemId = "CS1", WorkplaceId = "AP1" };
            var terminals = await new CardTerminals(context).GetCardTerms(Endpoint("EventService"), new EventService.GetCardTerminals { Context = ectx });
            Assert.Equal("OK", await new CardTerminals(context).UpdateCardTerminals(terminals, kontext.KonnektorKontextId));
            Assert.Equal("00:1B:B5:00:00:01", (await context.KonnektorKartenterminal.SingleAsync()).MACAddress);

            var cards = await new Cards(context).GetCds(Endpoint("EventService"), new EventService.GetCards { Context = ectx });
            Assert.Equal("OK", await new Cards(context).UpdateCards(cards, kontext.KonnektorKontextId, null));
            // Three card rows are stored. The certificate check for ECC reports two expirations.
            Assert.Equal(3, await context.KonnektorKarte.CountAsync());
            var expirations = await new Cards(context).GetCertExpirations(Endpoint("CertificateService"), new CertificateService.CheckCertificateExpiration
            {
                Context = new CertificateService.ContextType { MandantId = "Mandant1", ClientSystemId = "CS1", WorkplaceId = "AP1" }, Crypt = CertificateService.CryptType.ECC, CryptSpecified = true
            });
            Assert.Equal(2, expirations.CertificateExpiration.Length);

            var resources = await new ResourceInformation(context).GetResourceInfo(Endpoint("EventService"), new EventService.GetResourceInformation { Context = ectx });
            var stored = await context.Konnektor.SingleAsync(k => k.KonnektorId == konnektor.KonnektorId);
            // The tracked connector entity is passed in. After the update it must have TIStatus
            // set, and the single stored operating state must carry the out-of-date terminal
            // software condition.
            Assert.Equal("OK", await new ResourceInformation(context).UpdateConnectorResources(resources, stored, true));
            Assert.True(stored.TIStatus);
            Assert.Equal("EC_CardTerminal_Software_Out_Of_Date", (await context.KonnektorBetriebsstatus.SingleAsync()).ErrorCondition);
        }
    }

    [Fact]
    public async Task LogSearchBackupAndReboot()
    {
        var secunet = new CAPIBibliothekSecunet(Secunet);
        secunet.CreateClient();
        Assert.True(await secunet.BenutzerAnmelden(User, Password));
        // The Secunet log calls take Unix seconds, over a window from one day back to one minute
        // ahead.
        long from = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds(), to = DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeSeconds();
        // The search returns the HTTP status, and exactly one event matches the topic filter.
        Assert.Equal(200, await secunet.ProtokollSuchen(from, to, "system", "OP", "false", "%topic=CARD/CONNECTION/DOWN%", "I", "false"));
        Assert.Equal(1, secunet.GetAnzahlEvents());
        // As the device log page asks and reads it: all severities ("IWEF"), the time stamp a German date.
        Assert.Equal(200, await secunet.ProtokollDateiSuchen(from, to, null, "system", "OP", "IWEF", "false", 25000));
        // The entry time stamps are parsed as de-DE dates and must fall within the last day.
        Assert.Contains(secunet.GetLogEntries()!, e => e.message.StartsWith("topic=CARD/INSERTED;") && DateTime.Parse(e.timestamp, new System.Globalization.CultureInfo("de-DE")) > DateTime.Now.AddDays(-1));
        Assert.True(await secunet.SystemBackupErstellen(new CAPIBackupRequest { passwort = "Backup1!", umfang = "KOMPLETT" }));
        using var ms = new MemoryStream();
        await secunet.GetDownloadstream().CopyToAsync(ms);
        // The restore runs three times with the same bytes. Without a token it gives 300 and
        // provides a confirmation token. With the token but no terminal list it gives 418. With
        // the token and every terminal id it gives 204.
        Assert.Equal(300, await secunet.SystemBackupEinspielen(null, "Backup1!", ms.ToArray(), null));
        var token = secunet.GetConfirmationToken();
        Assert.Equal(418, await secunet.SystemBackupEinspielen(token, "Backup1!", ms.ToArray(), null));
        Assert.Equal(204, await secunet.SystemBackupEinspielen(token, "Backup1!", ms.ToArray(), secunet.GetKartenterminals()!.Select(t => t.cardTerminaId).ToList()));
        Assert.True(await secunet.SystemNeuStart());

        var rise = new CAPIBibliothekRise(Rise);
        rise.CreateClient();
        Assert.True(await rise.Login(User, Password));
        // Rise takes DateTime bounds and the filter "CT_ID_". At least one message must start with
        // CARD/CONNECTION/UP.
        Assert.True(await rise.SystemProtocol(DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(1), "CT_ID_"));
        Assert.Contains(rise.getSystemProtocol(), p => p.msg.StartsWith("CARD/CONNECTION/UP"));
        Assert.True(await rise.DownloadArchiveFile());
        // The downloaded archive is verified, then uploaded again with its own password and an
        // empty terminal selection.
        Assert.True(await rise.UploadArchiveFileVerify(rise.getArchiveFile()));
        Assert.True(rise.getArchiveFileVerified().verificationPassed);
        Assert.True(await rise.UploadArchiveFile(new CAPIJsonRiseArchiveVerify { base64EncodedArchive = rise.getArchiveFile().base64EncodedArchive, password = rise.getArchiveFile().password, selectedCardTerminals = new() }));
        Assert.True(await rise.Reboot());

        var koco = new CAPIBibliothekKoCo(KoCo);
        koco.CreateClient();
        Assert.True(await koco.Login(User, Password));
        Assert.True(await koco.ExportKonfiguratonsdaten(new CAPIJsonKoCoExportConfigICCSN { iccsn = "80276883110000017222" }));
        using var backup = new MemoryStream();
        await koco.GetDownloadstream()!.CopyToAsync(backup);
        // The wrong password fails the check. The full import stops at step 2, and the preparing
        // step returns null with the same reason.
        Assert.False(await koco.PruefeImportSicherung(new CAPIJsonKoCoImportConfigRequest1 { ImportPw = "falsch" }, backup.ToArray()));
        // A backup that does not decrypt (upload answers OK=false) stops the import at step 2.
        Assert.False(await koco.ImportKonfiguratonsdaten(new CAPIJsonKoCoImportConfigRequest1 { ImportPw = "falsch" }, backup.ToArray()));
        Assert.StartsWith("Schritt 2", koco.GetReasonPhrase());
        Assert.Null(await koco.ImportSicherungVorbereiten(new CAPIJsonKoCoImportConfigRequest1 { ImportPw = "falsch" }, backup.ToArray()));
        Assert.StartsWith("Schritt 2", koco.GetReasonPhrase());
        // GetPassword supplies the password of the export. The preparing step's reference,
        // terminal configurations and fingerprint are then handed on unchanged to the final step.
        Assert.True(await koco.PruefeImportSicherung(new CAPIJsonKoCoImportConfigRequest1 { ImportPw = koco.GetPassword() }, backup.ToArray()));
        var prepared = await koco.ImportSicherungVorbereiten(new CAPIJsonKoCoImportConfigRequest1 { ImportPw = koco.GetPassword() }, backup.ToArray());
        Assert.True(prepared.OK);
        Assert.True(await koco.ImportSicherungAbschliessen(new CAPIJsonKoCoImportConfigRequest4 { CfgReference = prepared.CfgReference, CT_CONFIGS = prepared.CT_CONFIGS, Konnektor_C_SAK_AUT_FINGERPRINT = prepared.Konnektor_C_SAK_AUT_FINGERPRINT }));
        // The import ends with a reboot of the connector, which ends the session.
        Assert.False(await koco.Reboot());
        Assert.True(await koco.Login(User, Password));
        Assert.True(await koco.Reboot());
    }

    /// <summary>KoCo log timestamps are German ("dd.MM.yyyy"); the search must count them on any host culture.</summary>
    [Fact]
    public async Task KoCoLogSearchCountsUnderInvariantCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // The culture is switched to invariant and restored in finally, so that a failing assert
        // does not leave it changed for later code.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var koco = new CAPIBibliothekKoCo(KoCo);
            koco.CreateClient();
            Assert.True(await koco.Login(User, Password));
            // Under the invariant culture the search must still count exactly one matching event
            // and return exactly one protocol entry.
            Assert.True(await koco.ProtokollSuchen(DateTime.Now.AddDays(-1), DateTime.Now.AddMinutes(1), "CARD/CONNECTION/DOWN%CtID="));
            Assert.Equal(1, koco.GetAnzahlEvents());
            Assert.Single(koco.getSystemProtocol());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>KoCo log pages come newest first: a first page of newer entries only does not end the search of an older window.</summary>
    [Fact]
    public async Task KoCoLogSearchReadsPastNewerPages()
    {
        var koco = new CAPIBibliothekKoCo(KoCo);
        koco.CreateClient();
        Assert.True(await koco.Login(User, Password));
        // `to` is taken before the delay and the 500 calls. Whatever those calls log therefore
        // lies after the searched window, yet the one older matching event must still be found.
        var to = DateTime.Now;
        await Task.Delay(10);
        for (int i = 0; i < 500; i++) Assert.True(await koco.RestartCardActivation());
        Assert.True(await koco.ProtokollSuchen(to.AddDays(-1), to, "CARD/CONNECTION/DOWN%CtID="));
        Assert.Equal(1, koco.GetAnzahlEvents());
        // The log-file search over the same window must also contain the entry with text
        // CARD/CONNECTION/DOWN.
        Assert.True(await koco.ProtokollDateiSuchen(to.AddDays(-1), to));
        Assert.Contains(koco.GetLogEntries(), e => e.TEXT == "CARD/CONNECTION/DOWN");
    }
}
