/*
 * Calls the WireGuard subnet, occupancy and parser helpers directly, and the import actions on a
 * controller built by hand against a test database instead of through HTTP. Belegt builds
 * occupancy from local networks alone. The other tests pass interfaces and terminals whose Address
 * lines are read from their raw config text. The import test builds .conf and ZIP files in memory
 * and reads the controller's answers by reflection on the value of each JsonResult.
 */
using System.IO.Compression;
using System.Text;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using TerminalManagementsystem.Data;
using TMS.Tests.Support;

namespace TMS.Tests.WireGuard;

/// <summary>
/// Rules and error paths of the WireGuard part: subnet calculation, occupancy from the
/// handshakes of <c>wg show dump</c>, and the import of .conf and ZIP files.
/// </summary>
public class WireGuardRuleTests
{
    /// <summary>
    /// No interfaces or terminals are passed, so the given nets are the only occupied ones, which
    /// the error text calls local networks.
    /// </summary>
    private static List<WireGuardBelegung> Belegt(params string[] netze) =>
        WireGuardSubnetz.ErmittleBelegung(new List<WireguardConfiguration>(), new List<WireGuardKartenterminal>(), netze.ToList());

    [Fact]
    public void SubnetCalculationRefusesWrongInputAndProposesAFreeNet()
    {
        // Zero participants is below the lower limit of 1.
        Assert.Equal("Die Anzahl der Teilnehmer muss zwischen 1 und 5000 liegen.", WireGuardSubnetz.Berechne(0, null, Belegt()).Fehler);
        // A prefix above 32 is not a valid IPv4 subnet.
        Assert.StartsWith("Ungültiges Subnetz \"10.1.2.0/33\"", WireGuardSubnetz.Berechne(3, "10.1.2.0/33", Belegt()).Fehler);
        // A /29 has 8 addresses; without network, broadcast and server 5 remain, so 6 participants
        // need /28, which leaves 13.
        Assert.Equal("Das Subnetz /29 bietet nur 5 Teilnehmerplätze. Für 6 Teilnehmer wird mindestens /28 benötigt.", WireGuardSubnetz.Berechne(6, "10.9.0.0/29", Belegt()).Fehler);

        var konflikt = WireGuardSubnetz.Berechne(3, "10.0.0.0/29", Belegt("10.0.0.4/30"));
        Assert.False(konflikt.Gueltig);
        Assert.Equal("Das Subnetz 10.0.0.0/29 überschneidet sich mit 10.0.0.4/30 (lokales Netz).", konflikt.Fehler);
        Assert.Equal("10.0.0.8/29", konflikt.Vorschlag);
    }

    [Fact]
    public void AutomaticSubnetSkipsOccupiedNetsAndListsServerAndParticipants()
    {
        var schnittstelle = new WireguardConfiguration { Name = "TMS-KT-WG0", Subnet = "10.0.0.0/29", RawConfigContent = "[Interface]\nAddress = 10.0.0.1/29\n" };
        var terminal = new WireGuardKartenterminal { Name = "X_P1", RawConfigContent = "[Interface]\nAddress = 10.0.0.9/32\n" };
        var belegung = WireGuardSubnetz.ErmittleBelegung(new() { schnittstelle }, new() { terminal }, new() { "10.0.0.16/28" });

        var ergebnis = WireGuardSubnetz.Berechne(5, null, belegung);

        Assert.True(ergebnis.Gueltig);
        Assert.Equal("10.0.0.32/29", ergebnis.Subnetz);
        Assert.Equal("10.0.0.33", ergebnis.ServerAdresse);
        Assert.Equal(new[] { "10.0.0.34", "10.0.0.35", "10.0.0.36", "10.0.0.37", "10.0.0.38" }, ergebnis.Teilnehmer);
        // Server .33 and participants .34 to .38 use all six hosts, leaving no free place.
        Assert.Equal(0, ergebnis.FreiePlaetze);
    }

    [Fact]
    public void OnlyCurrentHandshakesMarkClientConfigurationsTaken()
    {
        // In a wg show dump, the first line describes the interface; in each peer line the fourth
        // field is allowed-ips and the fifth the latest handshake in epoch seconds. Here the
        // handshakes are 30 seconds old, 600 seconds old and none (0).
        long now = 1_800_000_000;
        string dump = "privkey\tpubkey\t51820\toff\n"
            + $"peerA\tpsk\t127.0.0.1:40000\t10.0.0.2/32\t{now - 30}\t100\t200\t25\n"
            + $"peerB\tpsk\t127.0.0.1:40001\t10.0.0.3/32\t{now - 600}\t100\t200\t25\n"
            + "peerC\t(none)\t(none)\t10.0.0.4/32\t0\t0\t0\toff\n";
        // The map is keyed by the address without its prefix length.
        var handshakes = WireGuardController.ParsePeerHandshakesByAllowedIp(dump);
        Assert.Equal(now - 30, handshakes["10.0.0.2"]);

        var kts = new[] { "10.0.0.2/32", "10.0.0.3/32", "10.0.0.4/32" }
            .Select(a => new WireGuardKartenterminal { RawConfigContent = $"[Interface]\nAddress = {a}\n" }).ToList();

        // Only the 30-second-old handshake counts, so one terminal is marked taken.
        Assert.Equal(1, WireGuardPeerBelegung.BelegenNachHandshake(kts, handshakes, now));
        Assert.Equal(new[] { true, false, false }, kts.Select(k => k.Taken));
        // The 600-second-old handshake is not online either.
        Assert.False(WireGuardPeerBelegung.TunnelOnline(WireGuardPeerBelegung.HandshakeEpoch(kts[1], handshakes), now));
    }

    [Fact]
    public void ParserKeepsChainedHookCommandsAndRepeatedAllowedIps()
    {
        // A semicolon inside PostUp must not cut the value, and a second AllowedIPs line must add
        // to the first instead of replacing it.
        var details = WireGuardConfigParser.ParseSingle("[Interface]\nAddress = 10.0.0.1/24\nPostUp = iptables -A FORWARD -i %i -j ACCEPT; iptables -t nat -A POSTROUTING -j MASQUERADE\n\n"
            + "[Peer]\nPublicKey = x\nAllowedIPs = 10.0.0.2/32\nAllowedIPs = 192.168.10.0/24\n");

        Assert.Equal("iptables -A FORWARD -i %i -j ACCEPT; iptables -t nat -A POSTROUTING -j MASQUERADE", details.ExtraInterfaceFields["PostUp"]);
        Assert.Equal(new[] { "10.0.0.2/32", "192.168.10.0/24" }, details.AllowedIPs);
    }

    /// <summary>
    /// Wraps the bytes as an uploaded form file with the given file name.
    /// </summary>
    private static IFormFile Datei(string name, byte[] inhalt) => new FormFile(new MemoryStream(inhalt), 0, inhalt.Length, "file", name);

    private static byte[] Zip(params (string name, string inhalt)[] dateien)
    {
        var ms = new MemoryStream();
        // Disposing the archive writes its central directory, so the bytes are taken only after
        // the using block; leaveOpen keeps the MemoryStream usable.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (name, inhalt) in dateien)
                using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(inhalt);
        return ms.ToArray();
    }

    private static string Server(string key1, string key2) =>
        $"# TMS-Subnetz: 10.50.0.0/29\n[Interface]\nPrivateKey = {Convert.ToBase64String(new byte[32])}\nAddress = 10.50.0.1/29\nListenPort = 51830\n\n"
        + $"[Peer]\nPublicKey = {key1}\nAllowedIPs = 10.50.0.2/32\n\n[Peer]\nPublicKey = {key2}\nAllowedIPs = 10.50.0.3/32\n";

    /// <summary>
    /// A client file with the given private key and address that points at the server of Server.
    /// </summary>
    private static string Client(string privateKey, string address) =>
        $"[Interface]\nPrivateKey = {privateKey}\nAddress = {address}\n\n[Peer]\nPublicKey = x\nAllowedIPs = 10.50.0.1/32\nEndpoint = 127.0.0.1:51830\n";

    private static string Wert(IActionResult result, string name)
    {
        // The controller returns anonymous objects, so properties are read by name; a missing
        // property or another result type throws.
        object value = ((JsonResult)result).Value!;
        return (string)value.GetType().GetProperty(name)!.GetValue(value)!;
    }

    private static string Content(IActionResult result) => Wert(result, "content");

    [Fact]
    public async Task ImportRefusesIncompleteOrInconsistentFiles()
    {
        await using var db = await TmsDatabase.CreateAsync();
        await using var context = db.NewContext();
        // The program's own appsettings.json supplies the configuration; the last constructor
        // argument is passed as null.
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(TmsProgram.ProjectDirectory, "appsettings.json")).Build();
        var controller = new WireGuardController(configuration, context, new EmailSender(new EmailAttributes()), null);

        // A server file without [Peer] is refused with the missing section named.
        var ohnePeer = await controller.ImportWireGuardConfig(Datei("wgx.conf", Encoding.UTF8.GetBytes("[Interface]\nAddress = 10.50.0.1/29\n")));
        Assert.Contains("Die Datei enthält keinen [Peer]-Abschnitt.", Content(ohnePeer));

        // A ZIP whose server lists two peers but holds one client file is incomplete.
        string key = Convert.ToBase64String(new byte[32]);
        // The server lists peers a and b, but only the P1 client file is included, so 2 peers meet
        // 1 file.
        var unvollstaendig = await controller.ImportWireGuardConfig(Datei("export.zip", Zip(("wgx.conf", Server("a", "b")), ("wgx_P1.conf", Client(key, "10.50.0.2/32")))));
        Assert.Contains("Server-Konfiguration enthält <b>2</b> Peer(s), im ZIP wurden aber nur <b>1</b>", Content(unvollstaendig));

        // A complete ZIP shows the exported subnet and passes the payload on for saving.
        byte[] zip = Zip(("wgx.conf", Server("a", "b")), ("wgx_P1.conf", Client(key, "10.50.0.2/32")), ("wgx_P2.conf", Client(key, "10.50.0.3/32")));
        string vorschau = Content(await controller.ImportWireGuardConfig(Datei("export.zip", zip)));
        Assert.Contains("value='10.50.0.0/29'", vorschau);
        // The preview embeds the payload HTML-encoded in a hidden input; the regex takes its value
        // and decoding restores the text the save action expects.
        string payload = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(vorschau, "id='rawConfigHidden' value='([^']*)'").Groups[1].Value);

        // Saving as card-terminal import checks each client key against the server's peers.
        var gespeichert = await controller.ImportWireGuardConfigSave("wgx", "KT", payload);
        // The server's peer keys are just a and b, which cannot match any key taken from the
        // client files, so the save is refused.
        Assert.StartsWith("ZIP-Datei ist inkonsistent", Wert(gespeichert, "errormessage"));
        // A refused save writes no interface row.
        Assert.Empty(context.WireguardConfiguration);
    }
}
