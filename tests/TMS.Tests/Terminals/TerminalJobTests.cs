/*
 * Tests the card-terminal pages end to end. Each test starts TerminalStandIn, which runs the
 * program against its own database and answering terminals. The tests post forms and uploads
 * through its helpers, then check the JSON answers, the rendered pages and the database rows. Kt
 * sends a named terminal action: its first argument is true for the terminal behind CherryId and
 * false for the one behind OrgaId. Text pulls one string property out of a JSON answer. Results
 * from background jobs (boarding, history cleanup, proxy announcements) are awaited with bounded
 * polling or timeouts, never open-ended waits.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using static TMS.Tests.Terminals.TerminalStandIn;

namespace TMS.Tests.Terminals;

/// <summary>
/// The card-terminal jobs, each from the program's start against the stand-in terminals
/// (Cherry 127.0.0.21, Orga 127.0.0.22) and the card-check stand-in.
/// </summary>
[Collection("Kartenterminals")]
public class TerminalJobTests
{
    /// <summary>
    /// Works through the subnet pages, then waits for the background boarding, started with
    /// boardingInterval "3", to find both terminals. After that it covers licence, export, delete
    /// and manual adding on the boarding pages.
    /// </summary>
    [Fact]
    public async Task SubnetsAndBoardingFindTheStandInTerminals()
    {
        await using var t = await TerminalStandIn.StartAsync(boardingInterval: "3", managed: false);
        string m;
        // Tenant -1 is looked up by name because subnet datasets and import lines refer to the
        // tenant by name, not by id.
        await using (var context = t.Db.NewContext()) m = (await context.Mandant.FindAsync(-1))!.Mandantenname;

        // The /28 subnet spans sixteen addresses, .16 to .31, so it covers both terminals at .21
        // and .22.
        Assert.Contains("127.0.0.16/28", Text(await t.PostAsync("/Subnet/ShowSubnetList"), "content"));
        // Each dataset is pipe-separated: CIDR, own address, tenant name, admin PIN, active flag
        // and the row state "added". The second one has an octet of 300, above 255, and must be
        // rejected while the first is stored.
        var added = await t.PostAsync("/Subnet/SubmitSubnetList", ("datasets", $"127.0.0.32/29|127.0.0.1|{m}|12345678|false|added"), ("datasets", $"127.0.0.300/29|127.0.0.1|{m}|12345678|false|added"));
        Assert.Contains("127.0.0.300/29 =>ungültig", Text(added, "content"));
        // Import lines carry the same fields separated by semicolons, without the row state, one
        // subnet per line.
        var imported = await t.UploadAsync("/Subnet/ImportSubnetsFromList", true, "subnetze.csv", Encoding.UTF8.GetBytes($"127.0.0.48/29;127.0.0.1;{m};12345678;false" + Environment.NewLine), "text/csv");
        Assert.Contains("127.0.0.48/29", Text(imported, "content"));
        Assert.Contains("127.0.0.16/28", Text(await t.PostAsync("/Subnet/ProofSubnet", ("subnet", "127.0.0.16/28"), ("ipaddress", "127.0.0.1")), "message"));
        // The edit answers with the changed row, which must still carry the subnet after setting
        // it inactive.
        Assert.Contains("127.0.0.32/29", Text(await t.PostAsync("/Subnet/EditSubnetInList", ("subnet", "127.0.0.32/29"), ("ipaddress", "127.0.0.1"), ("mandantid", m), ("standardadminpin", "12345678"), ("active", "false")), "row"));
        // Without a WireGuard configuration of that address there is no subnet to propose.
        var adapter = await t.PostAsync("/Subnet/GetSubnetFromAdapter", ("ipaddress", "127.0.0.1"));
        Assert.Equal("127.0.0.1", Text(adapter, "ipaddress"));
        Assert.False(adapter.TryGetProperty("subnet", out _));
        await using (var context = t.Db.NewContext())
        {
            // Read straight from the database to show that the valid dataset was stored and the
            // invalid one was not.
            var cidrs = await context.Subnet.Select(s => s.CIDR).ToListAsync();
            Assert.Contains("127.0.0.32/29", cidrs);
            Assert.DoesNotContain("127.0.0.300/29", cidrs);
        }

        // The background boarding pings the active subnet and asks each address by SICCT discovery.
        List<Boarding> boardings = [];
        var counted = false;
        // Up to 60 tries one second apart, until two named boardings and at least one statistics
        // row exist. Rows with a null SICCTName are not counted.
        for (var i = 0; i < 60 && (boardings.Count < 2 || !counted); i++)
        {
            await Task.Delay(1000);
            await using var context = t.Db.NewContext();
            boardings = await context.Boarding.Where(b => b.SICCTName != null).ToListAsync();
            counted = await context.BoardingStatistik.AnyAsync();
        }
        // Ordering by IpAdresse as a string puts "...0.21" before "...0.22", so the CherryName
        // terminal comes first.
        Assert.Equal(new[] { CherryName, OrgaName }, boardings.OrderBy(b => b.IpAdresse).Select(b => b.SICCTName));
        // The manufacturer of the row at OrgaIp must be the value
        // MACAddress.getProviderWorldline() returns.
        Assert.Equal(MACAddress.getProviderWorldline(), boardings.Single(b => b.IpAdresse == OrgaIp).Hersteller);
        // Each run is counted per subnet.
        Assert.Contains("127.0.0.16/28", Text(await t.PostAsync("/Subnet/GetSubnetStatistik"), "content"));
        // A form POST with Switch=false turns the boarding service off.
        await t.Client.PostAsync("/Boarding/Service", new FormUrlEncodedContent(new Dictionary<string, string> { ["Switch"] = "false" }));
        // A link (GET) switches the service nothing back on.
        await t.Client.GetAsync("/Boarding/Service?Switch=true");
        await using (var context = t.Db.NewContext())
            Assert.StartsWith("-", context.Parameter.Single(p => p.Parametername == "BoardingInterval").Parameterwert);
        var index = await t.Client.GetStringAsync("/Boarding/Index");
        Assert.Contains(CherryName, index);
        Assert.Contains(OrgaName, index);

        var cherry = boardings.Single(b => b.IpAdresse == CherryIp).BoardingId.ToString();
        // "0000" is refused, while "12345678", the admin PIN the subnets use, opens the terminal
        // and reads its serial number.
        Assert.Contains("Invalid credentials", Text(await t.PostAsync("/Boarding/SubmitLicence", ("BoardingId", cherry), ("Password", "0000")), "errormessage"));
        var licence = await t.PostAsync("/Boarding/SubmitLicence", ("BoardingId", cherry), ("Password", "12345678"));
        Assert.Equal("SN00000001", Text(licence, "serialNumber"));
        Assert.Contains("red-dot", Text(licence, "licensed"));
        // The red-dot marker and the import refusal both show this terminal as unlicensed.
        Assert.Contains("nicht lizensiert", Text(await t.PostAsync("/Boarding/Import", ("BoardingId", cherry), ("Switch", "true")), "errormessage"));

        // The body is a JSON array of boarding ids. The zip must hold one entry starting with FF
        // FE, the UTF-16 little-endian byte order mark.
        var export = await t.Client.PostAsync("/Boarding/Export", new StringContent("[" + cherry + "]", Encoding.UTF8, "application/json"));
        Assert.Equal("application/zip", export.Content.Headers.ContentType!.MediaType);
        using (var zip = new System.IO.Compression.ZipArchive(await export.Content.ReadAsStreamAsync()))
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new BinaryReader(zip.Entries.Single().Open()).ReadBytes(2));

        await t.PostAsync("/Boarding/Delete", ("BoardingIds", cherry));
        // After its boarding row is deleted, the terminal is checked again by address and password
        // and shows up in the returned row.
        var found = await t.PostAsync("/Boarding/AdressePruefen", ("ipAddress", CherryIp), ("password", "12345678"));
        Assert.Contains(CherryName, Text(found, "row"));
        // Adds the terminal by hand with all the fields the check returned, including the MAC that
        // later tests also give the CherryId terminal.
        var add = await t.PostAsync("/Boarding/AddToBoardingList", ("ipAddress", CherryIp), ("sicctName", CherryName), ("serialNumber", "SN00000001"), ("macAddress", "00:1B:B5:00:00:01"), ("version", "3.1.0:1.0"), ("subnet", "127.0.0.16/28"), ("activeInterface", "ethernet"), ("hersteller", MACAddress.getProviderCherry()), ("password", "12345678"));
        Assert.True(add.GetProperty("success").GetBoolean());
        await using (var context = t.Db.NewContext())
        {
            // A terminal added by hand is marked as not boarded over UDP. BoardingInterval must
            // still be negative, so adding by hand does not turn the service back on.
            Assert.False((await context.Boarding.SingleAsync(b => b.IpAdresse == CherryIp)).BoardedByUdp);
            Assert.StartsWith("-", await Parameters.GetParameter(context, "BoardingInterval"));
        }
    }

    [Fact]
    public async Task BoardingListKeepsTheNamesOfSubTenants()
    {
        await using var t = await TerminalStandIn.StartAsync();
        int praxis;
        await using (var context = t.Db.NewContext())
        {
            // A sub-tenant of tenant -1, created directly in the database.
            var mandant = new Mandant { Mandantenname = "Praxis", ParentMandantId = -1 };
            context.Mandant.Add(mandant);
            await context.SaveChangesAsync();
            praxis = mandant.MandantId;
            // Two subnets of the same sub-tenant, each with one terminal row.
            foreach (var (cidr, ip) in new[] { ("127.0.0.64/29", "127.0.0.65"), ("127.0.0.72/29", "127.0.0.73") })
            {
                var subnet = new Subnet { CIDR = cidr, OwnIpAddress = "127.0.0.1", MandantId = praxis, StandardAdminPin = "12345678" };
                context.Subnet.Add(subnet);
                // Saving each subnet first gives it its SubnetId, which the boarding row right
                // after needs.
                await context.SaveChangesAsync();
                // The MAC ends with the last two characters of the address, so for the address
                // ending .65 it ends in ":65".
                context.Boarding.Add(new Boarding { SubnetId = subnet.SubnetId, IpAdresse = ip, SICCTName = "KT-" + ip, MacAdresse = "00:1B:B5:00:01:" + ip[^2..], FirstOnline = DateTime.Now });
            }
            await context.SaveChangesAsync();
        }
        // A new login takes the new sub-tenant into the user's tenants.
        await t.Client.GetAsync("/Home/Logout");
        await t.Program.LoginAsync("Admin", "Richtig1Passwort");

        // Two subnets of one sub-tenant on the list; the first visit also stores new parameters.
        Assert.Contains("KT-127.0.0.73", await t.Client.GetStringAsync("/Boarding/Index"));
        // Visiting the list must not change the sub-tenant's stored name.
        await using (var context = t.Db.NewContext())
            Assert.Equal("Praxis", (await context.Mandant.FindAsync(praxis))!.Mandantenname);
    }

    [Fact]
    public async Task DetailPagesAndLiveStatusOfBothDialects()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // After logout, a wrong password shows the error text, and a details page redirects
        // instead of rendering; the correct login restores access.
        await t.Client.GetAsync("/Home/Logout");
        Assert.Contains("Benutzername oder Passwort ungültig.", await (await t.Program.LoginAsync("Admin", "Falsch1Passwort")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Redirect, (await t.Client.GetAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}")).StatusCode);
        await t.Program.LoginAsync("Admin", "Richtig1Passwort");

        // The details page of the CherryId terminal must load without an error block, show
        // firmware 3.1.0 and list one pairing key as 64 hex digits, which is 32 bytes.
        var cherry = await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}");
        Assert.DoesNotContain("id=\"fehler\"", cherry);
        Assert.Contains("id=\"fwVersion\">3.1.0", cherry);
        Assert.Matches("<code>[0-9A-F]{64}</code>", cherry);
        // The OrgaId terminal uses the IndexOrga page. It shows its firmware under
        // sys_firmwareVersion and its pairing data as numbered blocks.
        var orga = await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}");
        Assert.DoesNotContain("id=\"fehler\"", orga);
        Assert.Contains("id=\"sys_firmwareVersion\">3.9.0", orga);
        Assert.Contains("Block 1", orga);

        // GetDeviceStatus returns an HTML table in "details" that holds each terminal's
        // identifier.
        Assert.Contains("<td>ORS1-0001</td>", Text(await t.Kt(true, "GetDeviceStatus"), "details"));
        Assert.Contains("<td>OR00000002</td>", Text(await t.Kt(false, "GetDeviceStatus"), "details"));
        // Before any tunnel or VPN is configured, the live status reads "down" and "off";
        // VpnAndWireguardOnTheTerminals checks the opposite after setting them.
        Assert.Equal("down", Text(await t.Kt(true, "GetMultiWireguardStatus"), "wgstatus"));
        Assert.Equal("off", Text(await t.Kt(true, "GetVpnUsage"), "vpnusage"));
        Assert.True((await t.PostAsync("/KartenterminalDetails/Ping", ("ipAddress", CherryIp))).GetProperty("pinged").GetBoolean());
        Assert.Equal("success", Text(await t.Kt(true, "GetPinStatus", ("lastip", "127.0.0.1")), "pingResult"));
    }

    [Fact]
    public async Task DeviceSettingsShowInTheNextReadAndInTheHistory()
    {
        await using var t = await TerminalStandIn.StartAsync();
        // Bound before any setting is sent, so the announcement datagram sent to this address and
        // port has a receiver and is not lost.
        using var connector = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.31"), 4742));

        Assert.Contains("neu gesetzt", Text(await t.Kt(true, "SetConfig", ("newdeviceName", CherryName), ("idleText", "Willkommen"), ("tls_caList", "RU"), ("kioskModeEnabled", "true")), "details"));
        await t.Kt(true, "SetScreen", ("brightness", "55"), ("screentimeoutMin", "2"), ("screentimeoutSec", "5"), ("touchSound", "true"), ("pineingabe", "true"));
        await t.Kt(true, "SetNTPConfiguration", ("ntpActive", "true"), ("serverList", "127.0.0.1"), ("minPollInterval", "5"), ("maxPollInterval", "9"));
        await t.Kt(true, "SetKonnektorConnectionParameter", ("serviceAnnouncementActive", "true"), ("serviceAnnouncementIntervall", "60"), ("serviceAnnouncementUnicast", "true"), ("serviceAnnouncementPort", "4742"), ("serviceAnnouncementIpAddress", "127.0.0.31"), ("terminalSignOffTimeout", "600"));
        await t.Kt(true, "SetRemotePin", ("remotePin", "9876"), ("remotePairing", "true"));
        // The network settings keep CherryIp as the address, so every later call still reaches the
        // terminal.
        await t.Kt(true, "SetNetwork", ("activeInterface", "ethernet"), ("networkMode", "static"), ("newipAddress", CherryIp), ("gateway", "127.0.0.1"), ("ipNetmask", "255.255.255.240"), ("dns1", "127.0.0.53"), ("dns2", ""), ("udpPort", "4742"), ("tcpPort", "4742"));
        var page = await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}");
        Assert.Contains("id=\"idleScreenMessage\">Willkommen", page);
        // Screen timeout 2 minutes plus 5 seconds is shown as 125 s.
        Assert.Contains("Helligkeit 55, Timeout 125 s", page);
        // The NTP line shows the state, the server and the min and max poll intervals, 5 and 9.
        Assert.Contains("id=\"ntp\">on 127.0.0.1 (5 - 9)", page);
        Assert.Contains("Unicast True 127.0.0.31:4742", page);
        Assert.Contains("<td>9876</td>", page);
        Assert.Contains("255.255.255.240", page);

        // The terminal answers the discovery at the connector address named in the request.
        Assert.Contains("127.0.0.31", Text(await t.Kt(true, "SendServiceDiscovery", ("serviceAnnouncementPort", "4742"), ("serviceAnnouncementIpAddress", "127.0.0.31")), "details"));
        // Waits at most five seconds for the announcement. The assertions after it only look at
        // its first byte and at the device name in its text.
        var announcement = await connector.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(0xA1, announcement.Buffer[0]);
        Assert.Contains(CherryName, Encoding.UTF8.GetString(announcement.Buffer));

        // A factory reset brings the delivery settings back; a reboot would keep them.
        Assert.Contains("neu gestartet", Text(await t.Kt(true, "Reboot"), "details"));
        // A reboot keeps the idle text, while the factory reset right after brings back the
        // default "Bereit".
        Assert.Contains("Willkommen", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));
        await t.Kt(true, "FactoryReset");
        Assert.Contains("id=\"idleScreenMessage\">Bereit", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));

        // Changing the password also updates Kartenterminal.Passwort, so the program keeps talking
        // to the terminal. The details page loads without an error block right after.
        Assert.Contains("geändert", Text(await t.Kt(true, "SetPassword", ("newPassword", "87654321")), "details"));
        await using (var context = t.Db.NewContext())
        {
            Assert.Equal("87654321", (await context.Kartenterminal.FindAsync(t.CherryId))!.Passwort);
        }
        Assert.DoesNotContain("id=\"fehler\"", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));

        await t.Kt(false, "SetSound", ("sound_keyClickEnabled", "true"), ("sound_volume", "8"), ("sound_pinNoiseVolume", "2"));
        // A volume of 101 is refused with the offending value in the message, while 8 was accepted
        // just before.
        Assert.Contains("Invalider Wert=101", Text(await t.Kt(false, "SetSound", ("sound_volume", "101"), ("sound_pinNoiseVolume", "2")), "errormessage"));
        await t.Kt(false, "SetNTP", ("sys_ntp_enabled", "true"), ("sys_ntp_serverIpAddr", "127.0.0.1"), ("sys_locale_timeZone", "UTC"));
        await t.Kt(false, "SetSicctParameter", ("adminSessionEnabled", "true"), ("blockReadTimeoutSec", "6"), ("messageReadTimeoutSec", "11"), ("maxErrors", "4"), ("tls_acceptTimeoutSec", "12"));
        await t.Kt(false, "SetKonnektorInterface", ("announcementIntervalSec", "45"), ("ipAddrUnicast", "127.0.0.31"), ("keepAliveIntervalSec", "20"), ("keepAliveTimeoutSec", "8"));
        await t.Kt(false, "SetConfig", ("newdeviceName", OrgaName), ("newhostname", "orga2"), ("idleText", "Hallo"), ("tls_caList", "ru"), ("kioskModeEnabled", "true"));
        await t.Kt(false, "SetNetwork", ("newipAddress", OrgaIp), ("gateway", "127.0.0.1"), ("ipNetmask", "255.255.255.240"), ("dns1", "127.0.0.53"), ("udpPort", "4742"), ("tcpPort", "4742"));
        await t.Kt(false, "SetRemotePin", ("pinEnabled", "false"), ("pairingEnabled", "true"));
        // The OrgaId terminal offers no factory reset through the program and says so in the error
        // message.
        Assert.Contains("nicht zur Verfügung", Text(await t.Kt(false, "FactoryReset"), "errormessage"));
        var orga = await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}");
        // Each setting sent above must appear in the next read of the details page, for example
        // pinEnabled false as rmi_smcb_pinEnabled False.
        foreach (var shown in new[] { "id=\"sound_volume\">8", "id=\"sys_ntp_serverIpAddr\">127.0.0.1", "id=\"sicct_maxErrors\">4", "id=\"sicct_ipAddrUnicast\">127.0.0.31", "id=\"gui_idleMessage\">Hallo", "id=\"net_lan_subnetMask\">255.255.255.240", "id=\"rmi_smcb_pinEnabled\">False" })
            Assert.Contains(shown, orga);

        // Every action is in the history, which the history page lists and filters.
        var history = await t.HistoryAsync(t.CherryId);
        Assert.Contains("Die allgemeinen Parameter wurden neu gesetzt.", history);
        // The password entry is matched in either capitalization.
        Assert.Contains(history, h => h.Contains("Passwort") || h.Contains("passwort"));
        Assert.Contains(await t.HistoryAsync(t.OrgaId), h => h.Contains("sound_volume"));
        // The Bildschirmparameter filter keeps the screen entries and drops the general-parameter
        // ones.
        var list = await t.Client.GetStringAsync("/KartenterminalHistorie/Index?filter=Bildschirmparameter");
        Assert.Contains("Bildschirmparameter wurden gesetzt.", list);
        Assert.DoesNotContain("Die allgemeinen Parameter wurden neu gesetzt.", list);

        // The cleanup service removes rows older than DeleteKartenterminalhistorieLogAfterDays.
        await using (var context = t.Db.NewContext())
        {
            // Dated 200 days back, so the cleanup service has to remove it.
            context.Kartenterminalhistorie.Add(new Kartenterminalhistorie { KartenterminalId = t.CherryId, DatumZeit = DateTime.Now.AddDays(-200), Benutzer = "alt", Aktion = "Alter Eintrag" });
            await context.SaveChangesAsync();
        }
        // Checks up to 30 times, one second apart, until the old entry is gone.
        for (var i = 0; i < 30 && (await t.HistoryAsync(t.CherryId)).Contains("Alter Eintrag"); i++) await Task.Delay(1000);
        Assert.DoesNotContain("Alter Eintrag", await t.HistoryAsync(t.CherryId));
    }

    [Fact]
    public async Task FirmwareUpdateOfBothDialects()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // The terminal takes an http URL and reports a running download of it; text that is not a
        // URL is refused.
        Assert.Contains("initialisiert", Text(await t.Kt(true, "SetUpdateUrl", ("url", "http://127.0.0.1/fw.bin")), "status"));
        Assert.Contains("downloading http://127.0.0.1/fw.bin", Text(await t.Kt(true, "GetUpdateStatus"), "status"));
        Assert.Contains("Invalid input", Text(await t.Kt(true, "SetUpdateUrl", ("url", "keine Adresse")), "errormessage"));

        // A "version=3.2.0" first line followed by 70000 wrapping bytes; after upload, the status
        // must name 3.2.0 as installed.
        var image = Encoding.ASCII.GetBytes("version=3.2.0\n").Concat(Enumerable.Range(0, 70000).Select(i => (byte)i)).ToArray();
        Assert.Contains("hochgeladen", Text(await t.UploadAsync("/KartenterminalDetails/SetUpdateFile", true, "fw.bin", image), "status"));
        Assert.Contains("installed,  FW-Version=3.2.0", Text(await t.Kt(true, "GetUpdateStatus", ("getVersion", "true")), "status"));

        // The upload to the OrgaId terminal is a two-step process. The status names the firmware
        // version and carries a session id in a hidden input.
        var orgaImage = Encoding.ASCII.GetBytes("version=4.0.0\n").Concat(Enumerable.Range(0, 9000).Select(i => (byte)i)).ToArray();
        var upload = Text(await t.UploadAsync("/KartenterminalDetails/SetUpdateFile", false, "fw.bin", orgaImage), "status");
        Assert.Contains("Firmware 4.0.0", upload);
        // Takes the lowercase hex session id out of the status HTML; UpdateSubmit and UpdateBreak
        // both need it.
        var session = Regex.Match(upload, "class=\"sessionid\" value=\"([0-9a-f]+)\"").Groups[1].Value;
        Assert.Contains("Das Update wird durchgeführt", Text(await t.Kt(false, "UpdateSubmit", ("sessionid", session)), "status"));
        Assert.Contains("id=\"sys_firmwareVersion\">4.0.0", await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}"));

        // An upload without a version line still yields a session, which UpdateBreak then cancels.
        upload = Text(await t.UploadAsync("/KartenterminalDetails/SetUpdateFile", false, "fw.bin", Encoding.ASCII.GetBytes("kein Abbild")), "status");
        session = Regex.Match(upload, "class=\"sessionid\" value=\"([0-9a-f]+)\"").Groups[1].Value;
        Assert.Contains("abgebrochen", Text(await t.Kt(false, "UpdateBreak", ("sessionid", session)), "status"));
    }

    [Fact]
    public async Task VpnAndWireguardOnTheTerminals()
    {
        await using var t = await TerminalStandIn.StartAsync();
        // A complete tunnel configuration with interface and peer sections, used both for parsing
        // and for setting it on both terminals.
        const string conf = "[Interface]\nPrivateKey = cHUyvkVyeOKnlij6aQPefxSotKToopq6gIQrwdLpuEQ=\nAddress = 10.8.0.6/32\nDNS = 10.8.0.1\n[Peer]\nPublicKey = cGTwzsT0AlucN7wyaSWbXKHnxMCqrMNmPNnwBYUzuPPfCM==\nEndpoint = 127.0.0.40:51820\nAllowedIPs = 10.8.0.0/24\nPersistentKeepalive = 25\n";

        // Parsing an uploaded configuration returns the peer's Endpoint as peeraddress and the
        // interface Address as clientip.
        var read = await t.UploadAsync("/KartenterminalDetails/GetWireguardData", true, "wg0.conf", Encoding.ASCII.GetBytes(conf));
        Assert.Equal("127.0.0.40:51820", Text(read, "peeraddress"));
        Assert.Equal("10.8.0.6/32", Text(read, "clientip"));
        // The VPN file is read parameter by parameter; clientIdMode "Seriennummer" comes back as
        // "serialnumber".
        var vpn = await t.UploadAsync("/KartenterminalDetails/GetVpnData", true, "vpn.json", Encoding.UTF8.GetBytes("{\"type\":\"ipsec\",\"parameters\":[{\"name\":\"remoteGatewayIp\",\"value\":\"127.0.0.41\"},{\"name\":\"clientIdMode\",\"value\":\"Seriennummer\"}]}"), "application/json");
        Assert.Equal("127.0.0.41", Text(vpn, "remoteGatewayIp"));
        Assert.Equal("serialnumber", Text(vpn, "clientIdMode"));

        Assert.Contains("gesetzt", Text(await t.Kt(true, "SetWireguardConfiguration", ("wireguardStatus", "true"), ("wireguardPeerAddress", "127.0.0.40:51820"), ("wireguardPeerPublicKey", "cGTwzsT0AlucN7wyaSWbXKHnxMCqrMNmPNnwBYUzuPPfCM=="), ("wireguardAllowedIps", "10.8.0.0/24"), ("wireguardClientIp", "10.8.0.5"), ("wireguardDnsIps", "10.8.0.1"), ("wireguardPersistentKeepaliveInterval", "25"), ("wireguardMtuSize", "1420"), ("wireguardkeys", "true"), ("wireguardPresharedKey", "cHNr"), ("wireguardClientPrivateKey", "cHUyvkVyeOKnlij6aQPefxSotKToopq6gIQrwdLpuEQ=")), "details"));
        Assert.Equal("up", Text(await t.Kt(true, "GetMultiWireguardStatus"), "wgstatus"));
        Assert.Contains("id=\"wireguard\">up", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));

        // Two configurations are sent, the second holding only an "[Interface]" line.
        // GetMultiWireguardStatus must then list exactly one "up".
        await t.Kt(true, "SetMultiWireguardConfiguration", ("configuration[0].index", "0"), ("configuration[0].name", "wg0"), ("configuration[0].config", conf), ("configuration[1].index", "1"), ("configuration[1].name", "kurz"), ("configuration[1].config", "[Interface]"), ("wgstatus.useVpn", "wireguard"));
        var multi = await t.Kt(true, "GetMultiWireguardStatus");
        Assert.Equal(new[] { "up" }, multi.GetProperty("multiwgstatus").EnumerateArray().Select(s => s.GetString()));

        // Setting the VPN turns vpnstatus to "up" in the same status call that reports the tunnel.
        Assert.Contains("VPN-Konfiguration wurde gesetzt", Text(await t.Kt(true, "SetVpnConfiguration", ("vpnStatus", "true"), ("mschapUsername", "kt1"), ("mschapPassword", "geheim"), ("mschapClientIdType", "fqdn"), ("mschapClientIdText", "kt1"), ("vpnserverIpAddress", "127.0.0.41"), ("vpnlocalBypassRoutes", "10.0.0.0/8"), ("vpncaCert", "CA"), ("vpndpdDelay", "30"), ("vpndpdTimeout", "120"), ("webinterfaceAlwaysOn", "true"), ("sicctinterfaceLocal", "true")), "details"));
        Assert.Equal("up", Text(await t.Kt(true, "GetMultiWireguardStatus"), "vpnstatus"));

        // The OrgaId terminal takes the whole configuration text and gives it back, together with
        // a short status line.
        Assert.Contains("gesetzt", Text(await t.Kt(false, "SetWireguardConfigurationOrga", ("wgStatus", "true"), ("wgConfiguration", conf)), "details"));
        var orga = await t.Kt(false, "GetWireguardConfigurationOrga");
        Assert.True(orga.GetProperty("wgstatus").GetBoolean());
        Assert.Equal("wireguard up", Text(orga, "wgshortinfo"));
        Assert.Contains("Endpoint = 127.0.0.40:51820", Text(orga, "wgconfiguration"));
    }

    [Fact]
    public async Task RemoteSmcbPinAndPairing()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // Cherry: key over cobra, AES-CMAC challenge and PIN dialogue over cobra-smcb.
        Assert.Contains("80276883110000000001", Text(await t.Kt(true, "SMCBAuthentifizierungRequest", ("iccsn", "80276883110000000001")), "eingabe"));
        Assert.Contains("PIN wurde an das Kartenterminal übertragen", Text(await t.Kt(true, "SetSMCBPin", ("smcbPin", "1234"), ("iccsn", "80276883110000000001")), "details"));
        // The PIN the terminal received can be read back, and the details page shows the card in
        // slot 2 as verified.
        Assert.Equal("1234", Text(await t.Kt(true, "GetSmcbPin"), "pin"));
        Assert.Contains("Slot 2: 80276883110000000001, verified", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));

        // Orga: subscription, PIN event and verifyPin; a wrong PIN is refused with the attempts left.
        Assert.Contains("angefordert", Text(await t.Kt(false, "SMCBAuthentifizierungRequest", ("iccsn", "80276883110000000002")), "eingabe"));
        // A wrong PIN is refused, and the message gives 2 remaining attempts.
        Assert.Contains("Verbleibende Versuche=2", Text(await t.Kt(false, "SetSMCBPin", ("smcbPin", "12"), ("iccsn", "80276883110000000002")), "errormessage"));
        // A new authentication request is made before the second PIN, as for the first one.
        await t.Kt(false, "SMCBAuthentifizierungRequest", ("iccsn", "80276883110000000002"));
        Assert.Contains("übertragen", Text(await t.Kt(false, "SetSMCBPin", ("smcbPin", "123456"), ("iccsn", "80276883110000000002")), "details"));
        Assert.Contains("80276883110000000002 verified (3)", await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}"));

        // For each terminal: one pairing is confirmed and one is cancelled.
        foreach (var cherry in new[] { true, false })
        {
            Assert.Contains("pairen", Text(await t.Kt(cherry, "PairingRequest"), "eingabe"));
            await t.Kt(cherry, "ConfirmPairing", ("cancel", "false"));
            Assert.Contains("pairen", Text(await t.Kt(cherry, "PairingRequest"), "eingabe"));
            await t.Kt(cherry, "ConfirmPairing", ("cancel", "true"));
        }
        var cherryPage = await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}");
        // One key from the start plus one confirmed pairing, the cancelled one adding none: 2 keys
        // on the CherryId page.
        Assert.Equal(2, Regex.Matches(cherryPage, "<code>[0-9A-F]{64}</code>").Count);
        Assert.Contains("Block 2", await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}"));

        // Deleting key 2 of block 1 leaves a single key on the page.
        Assert.Contains("Schlüssel 2 im Paringblock 1 wurde gelöscht", Text(await t.Kt(true, "DeletePairing", ("blockid", "1"), ("keyid", "2")), "details"));
        Assert.Single(Regex.Matches(await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"), "<code>[0-9A-F]{64}</code>"));
        // Block 9 is unknown. Deleting block 0 is then expected to remove "Block 1" from the page.
        Assert.Contains("Unknown blockId", Text(await t.Kt(false, "DeletePairing", ("blockid", "9"), ("keyid", "1")), "errormessage"));
        await t.Kt(false, "DeletePairing", ("blockid", "0"), ("keyid", "0"));
        Assert.DoesNotContain("Block 1", await t.Client.GetStringAsync($"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}"));
    }

    /// <summary>SMC-B PIN entry started on two Cherry terminals in turn: the PIN goes to the terminal it was entered for.</summary>
    [Fact]
    public async Task SmcbPinOfTwoTerminalsAtOnce()
    {
        await using var t = await TerminalStandIn.StartAsync(secondCherry: true);
        Assert.Contains("80276883110000000001", Text(await t.Kt(true, "SMCBAuthentifizierungRequest", ("iccsn", "80276883110000000001")), "eingabe"));
        // The second terminal is reached by posting its address and name directly, as Kt only
        // addresses the two default terminals.
        Assert.Contains("80276883110000000002", Text(await t.PostAsync("/KartenterminalDetails/SMCBAuthentifizierungRequest", ("ipAddress", Cherry2Ip), ("deviceName", Cherry2Name), ("iccsn", "80276883110000000002")), "eingabe"));
        Assert.Contains("übertragen", Text(await t.Kt(true, "SetSMCBPin", ("smcbPin", "1234"), ("iccsn", "80276883110000000001")), "details"));
        // The PIN entered for the first card marks only that card verified; the second terminal's
        // card stays unverified.
        Assert.Contains("80276883110000000001, verified", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.CherryId}"));
        Assert.DoesNotContain("80276883110000000002, verified", await t.Client.GetStringAsync($"/KartenterminalDetails/Index?kartenterminalId={t.Cherry2Id}"));
    }

    /// <summary>
    /// The history page's script in a browser east of UTC (run by node): a range from 00:30 shows
    /// that day, and the CSV export keeps a cell with '#' whole.
    /// </summary>
    [Fact]
    public async Task HistoryPageScriptKeepsDayAndHashInExport()
    {
        await using var t = await TerminalStandIn.StartAsync();
        // The range starts at 00:30, the time at which a conversion through UTC in a zone east of
        // UTC lands on the day before.
        var page = await t.Client.GetStringAsync("/KartenterminalHistorie/Index?von=2025-03-10T00:30&bis=2025-03-10T23:00");
        // Returns the page text from the first occurrence of start up to, but not including, the
        // next occurrence of end.
        string Part(string start, string end) { var i = page.IndexOf(start); return page[i..page.IndexOf(end, i)]; }
        // Pulls the range variable and the two functions out of the page and adds stubs: a header
        // cell, one row with a '#' in it, and a link that receives the export. fetch then prints
        // what the link points to.
        var js = Part("var von =", ";") + ";" + Part("function splitDateTime", "document.addEventListener") + Part("function exportTableToCSV", "var timer") + """
            var link = { click() {} }, cell = s => ({ innerText: s });
            var document = { querySelectorAll: s => s == '.table-header th' ? [cell('Aktion')] : [{ querySelectorAll: () => [cell('Karte #2 gesteckt')] }], createElement: () => link, body: { appendChild() {}, removeChild() {} } };
            console.log(JSON.stringify(splitDateTime(von)));
            exportTableToCSV();
            fetch(link.href).then(r => r.text()).then(console.log);
            """;
        // node reads the script from standard input ("-").
        var info = new ProcessStartInfo("node", "-") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        // Berlin is one hour ahead of UTC at that time of year, so 00:30 local time is 23:30 UTC
        // of the day before.
        info.Environment["TZ"] = "Europe/Berlin";
        using var node = Process.Start(info)!;
        await node.StandardInput.WriteAsync(js);
        // Closing standard input ends the script so node runs it and exits.
        node.StandardInput.Close();
        var output = await node.StandardOutput.ReadToEndAsync();
        await node.WaitForExitAsync();
        // The split must keep the local day and time, 00:30 on the same day, not the UTC one.
        Assert.Contains("{\"date\":\"2025-03-10\",\"time\":\"00:30\"}", output);
        // The exported CSV must hold the cell quoted and complete, '#' included.
        Assert.Contains("\"Karte #2 gesteckt\"", output);
    }

    [Fact]
    public async Task CardCheckAsksTheConfiguredService()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // Checking a card by ICCSN reports it as blocked and returns a 64-digit uppercase hex
        // hash.
        var kms = await t.Kt(true, "CheckCard", ("iccsn", "80276003600000000009"));
        Assert.Contains("gesperrt", Text(kms, "details"));
        Assert.Matches("^[0-9A-F]{64}$", Text(kms, "hash1"));
        // KtCheckCard reads the card in the terminal itself and returns its ICCSN and an active
        // state.
        var kt = await t.Kt(true, "KtCheckCard");
        Assert.Equal("80276003600000000001", Text(kt, "iccsn"));
        Assert.Contains("aktiv", Text(kt, "details"));
        Assert.Contains("active", Text(await t.Kt(false, "CheckCard", ("iccsn", "80276003550000000002")), "details"));
        // An ICCSN of "123" is answered with an unknown-card error.
        Assert.Contains("Unbekannte Karte", Text(await t.Kt(false, "CheckCard", ("iccsn", "123")), "errormessage"));
    }

    [Fact]
    public async Task TerminalGroups()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // Create answers with a redirect whose Location carries the message URL-encoded, hence
        // "%20" for the space.
        var created = await t.Client.PostAsync("/Kartenterminalgruppe/Create", new FormUrlEncodedContent(new Dictionary<string, string> { ["Gruppenname"] = "Praxis A", ["Beschreibung"] = "Empfang" }));
        Assert.Contains("wurde%20erstellt", created.Headers.Location!.ToString());
        // Creating the same name again is refused; the Location is decoded before matching.
        Assert.Contains("existiert schon", WebUtility.UrlDecode((await t.Client.PostAsync("/Kartenterminalgruppe/Create", new FormUrlEncodedContent(new Dictionary<string, string> { ["Gruppenname"] = "Praxis A" }))).Headers.Location!.ToString()));
        // anzahlkts counts the group's terminals after each change: 1, 2, then 1 after removing
        // the OrgaId terminal.
        Assert.Equal(1, (await t.PostAsync("/Kartenterminalgruppe/AddCardterminal", ("Gruppenname", "Praxis A"), ("KartenterminalId", t.CherryId.ToString()))).GetProperty("anzahlkts").GetInt32());
        Assert.Equal(2, (await t.PostAsync("/Kartenterminalgruppe/AddCardterminal", ("Gruppenname", "Praxis A"), ("KartenterminalId", t.OrgaId.ToString()))).GetProperty("anzahlkts").GetInt32());
        // Group name and description are changed in one call carried in the query string.
        Assert.True((await t.PostAsync($"/Kartenterminalgruppe/ChangeGroupName?oldGroupName=Praxis A&newGroupName=Praxis B&oldDescription=Empfang&newDescription=Anmeldung")).GetProperty("success").GetBoolean());
        Assert.Equal(1, (await t.PostAsync("/Kartenterminalgruppe/DelKartenterminal", ("gruppenname", "Praxis B"), ("kartenterminalId", t.OrgaId.ToString()))).GetProperty("anzahlkts").GetInt32());
        var page = await t.Client.GetStringAsync("/Kartenterminalgruppe/Index");
        Assert.Contains("data-gruppe=\"Praxis B\"", page);
        Assert.Contains("value=\"Anmeldung\"", page);
        Assert.Contains("<li>ORS1-0001 (127.0.0.21)", page);
        Assert.DoesNotContain("<li>ORGA6141-0002", page);
        // Deleting a group first shows a confirmation page; after the delete, the group is gone
        // from the list.
        Assert.Contains("löschen?", await t.Client.GetStringAsync("/Kartenterminalgruppe/DisplayDelGroup?gruppenname=Praxis%20B"));
        await t.Client.PostAsync("/Kartenterminalgruppe/DelGroup", new FormUrlEncodedContent(new Dictionary<string, string> { ["gruppenname"] = "Praxis B" }));
        Assert.DoesNotContain("Praxis B", await t.Client.GetStringAsync("/Kartenterminalgruppe/Index"));
        // Adding the terminal to a group left an entry in its history.
        Assert.Contains("zur Gruppe", string.Join("|", await t.HistoryAsync(t.CherryId)));
    }

    [Fact]
    public async Task TerminalListFilterAndDetailsByMac()
    {
        await using var t = await TerminalStandIn.StartAsync();

        var list = await t.Client.GetStringAsync("/Kartenterminal/Index");
        Assert.Contains("href=\"/Kartenterminal\"", list);
        // The list links each terminal to the details page for its kind: Index for the CherryId
        // terminal, IndexOrga for the OrgaId one.
        Assert.Contains($"href=\"/KartenterminalDetails?kartenterminalId={t.CherryId}\">{CherryName}", list);
        Assert.Contains($"href=\"/KartenterminalDetails/IndexOrga?kartenterminalId={t.OrgaId}\">{OrgaName}", list);
        var filtered = await t.Client.GetStringAsync("/Kartenterminal/Index?filter=ORGA");
        Assert.Contains(OrgaName, filtered);
        Assert.DoesNotContain(CherryName, filtered);
        // The connector's own name for the terminal (Verwaltete Karten jumps with it) finds it by its MAC.
        await using (var context = t.Db.NewContext())
        {
            // A connector context with one connector terminal named "kt-empfang", carrying the MAC
            // that the CherryId terminal has.
            var kontext = new BRIRENEX.Konnektor.Models.KonnektorKontext { Konnektor = new BRIRENEX.Konnektor.Models.Konnektor { Bezeichnung = "K1", Konnektorname = "K1", IPAddress = "127.0.0.2", HttpSDS = "https" }, MandantId = "M1", ClientSystemId = "C1", WorkplaceId = "W1" };
            context.KonnektorKartenterminal.Add(new BRIRENEX.Konnektor.Models.KonnektorKartenterminal { KonnektorKontext = kontext, CtId = "CT1", CardTerminalName = "kt-empfang", MACAddress = "00:1B:B5:00:00:01", IPAddress = CherryIp, Slots = "4", IS_PHYSICAL = true, Connected = true, GetTerminalTimeStamp = DateTime.Now });
            await context.SaveChangesAsync();
        }
        // Filtering by that connector name must find the CherryId terminal only.
        filtered = await t.Client.GetStringAsync("/Kartenterminal/Index?filter=kt-empfang");
        Assert.Contains(CherryName, filtered);
        Assert.DoesNotContain(OrgaName, filtered);

        // As the WireGuard page asks for it (jQuery's Macs[]).
        var details = Text(await t.PostAsync("/Kartenterminal/showDetails", ("Macs[]", "00:1B:B5:00:00:01"), ("activateMenu", "true")), "details");
        Assert.Contains($"<h5>{CherryName}</h5>", details);
        Assert.Contains($"/KartenterminalDetails?kartenterminalId={t.CherryId}", details);
        Assert.DoesNotContain(OrgaName, details);
    }

    [Fact]
    public async Task ImportedTerminalRowsReadBackOnDashboardAndGroups()
    {
        await using var t = await TerminalStandIn.StartAsync();

        // The stand-in's rows are written as Boarding/Import writes them, without SmcbPin.
        await t.Client.PostAsync("/Kartenterminalgruppe/Create", new FormUrlEncodedContent(new Dictionary<string, string> { ["Gruppenname"] = "Praxis" }));
        await t.PostAsync("/Kartenterminalgruppe/AddCardterminal", ("Gruppenname", "Praxis"), ("KartenterminalId", t.CherryId.ToString()));
        // The dashboard must render, counting 2 terminals in all and 1 in the new group.
        var dashboard = await t.Client.GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, dashboard.StatusCode);
        var tiles = await dashboard.Content.ReadAsStringAsync();
        Assert.Contains("Gesamt: 2", tiles);
        Assert.Contains("Praxis: 1", tiles);
        Assert.Contains($"<li>{CherryName} (127.0.0.21)", await t.Client.GetStringAsync("/Kartenterminalgruppe/Index"));
    }

    [Fact]
    public async Task ProxyForwardsDiscoveryAndTcpAndLogsIt()
    {
        await using var t = await TerminalStandIn.StartAsync();
        // Gives the Administrator role the rights for these function names back before the proxy
        // pages are used.
        await t.Db.GrantAsync("Konnektoren", "Verbindung");
        // Listens where the Konnektor row below points, so the forwarded announcement can be
        // received.
        using var connector = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.31"), 4742));
        await using (var context = t.Db.NewContext())
        {
            context.Konnektor.Add(new BRIRENEX.Konnektor.Models.Konnektor { Bezeichnung = "Konnektor 1", IPAddress = "127.0.0.31", Konnektorname = "Konnektor 1", HttpSDS = "https" });
            await context.SaveChangesAsync();
        }

        Assert.Contains("kartenterminal", Text(await t.PostAsync("/KartenterminalProxy/AddProxyEntryShow"), "content"));
        // Creates a proxy entry with UDP port 4760 and TCP port 50011. The edit below moves them
        // to 4761 and 50012.
        Assert.Contains("erfolgreich angelegt", Text(await t.PostAsync("/KartenterminalProxy/AddProxyEntrySubmit", ("kartenterminal", CherryName), ("konnektor", "Konnektor 1"), ("udpip", "127.0.0.1"), ("udpport", "4760"), ("tcpip", "127.0.0.1"), ("tcpport", "50011")), "message"));
        int proxyId;
        await using (var context = t.Db.NewContext()) proxyId = (await context.ProxyKartenterminal.SingleAsync()).ProxyKartenterminalId;
        Assert.Contains("value=\"4760\"", Text(await t.PostAsync($"/KartenterminalProxy/EditProxyEntryShow?proxyid={proxyId}"), "content"));
        Assert.Contains("erfolgreich übernommen", Text(await t.PostAsync("/KartenterminalProxy/EditProxyEntrySubmit", ("proxyid", proxyId.ToString()), ("konnektor", "Konnektor 1"), ("udpip", "127.0.0.1"), ("udpport", "4761"), ("tcpip", "127.0.0.1"), ("tcpport", "50012")), "message"));
        await t.PostAsync("/KartenterminalProxy/EditProxyOnChange?kartenterminal=ORS1-0001&konnektor=Konnektor%201");
        Assert.Equal(HttpStatusCode.OK, (await t.Client.PostAsync("/KartenterminalProxy/ChangeProxyActivation?activated=true", null)).StatusCode);
        await t.Client.PostAsync($"/KartenterminalProxy/ChangeKartenterminalActivation?proxyid={proxyId}&activated=true", null);
        Assert.Contains("127.0.0.1:50012", await t.Client.GetStringAsync("/KartenterminalProxy/Index"));

        // The terminal's announcement reaches the connector with the proxy's TCP address in it.
        var announcement = await connector.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(40));
        // Bytes 8 to 11 hold the proxy's TCP address 127.0.0.1.
        Assert.Equal(new byte[] { 127, 0, 0, 1 }, announcement.Buffer[8..12]);
        // The last two bytes are 50012 in big-endian order, 0xC35C, the TCP port set in the edit.
        Assert.Equal(new byte[] { 0xC3, 0x5C }, announcement.Buffer[^2..]);
        // A TCP connection to the proxy port must reach the terminal. The five bytes sent come
        // back unchanged within five seconds.
        using (var tcp = new TcpClient())
        {
            await tcp.ConnectAsync("127.0.0.1", 50012);
            var stream = tcp.GetStream();
            await stream.WriteAsync(Encoding.ASCII.GetBytes("SICCT"));
            var buffer = new byte[5];
            await stream.ReadExactlyAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("SICCT", Encoding.ASCII.GetString(buffer));
        }
        // Gives the proxy half a second to write its log rows before the log is read.
        await Task.Delay(500);
        var log = Text(await t.PostAsync($"/KartenterminalProxy/ShowProxyLog?proxyid={proxyId}&udp=true&tcp=true"), "log");
        Assert.Contains("UDP Service Announcement forwarded to Konnektor", log);
        Assert.Contains("TCP Tunnel between", log);

        // The daily log cleanup keeps DeleteProxyKartenterminalLogAfterDays (21) days.
        await using (var context = t.Db.NewContext())
        {
            // 30 days old, beyond the 21 days kept, so the cleanup must remove it.
            context.ProxyKartenterminalLog.Add(new ProxyKartenterminalLog { ProxyKartenterminalId = proxyId, Timestamp = DateTime.Now.AddDays(-30), Severity = "Info", Log = "alt" });
            await context.SaveChangesAsync();
        }
        // A minimal service provider whose TMSContext is a new context for this test's database,
        // as the cleanup controller reads contexts through scopes.
        var services = new ServiceCollection().AddScoped<TMSContext>(_ => t.Db.NewContext()).BuildServiceProvider();
        var cleanup = new BRIRENEX.Controllers.ProxyKartenterminalLogServiceController(services.GetRequiredService<IServiceScopeFactory>());
        // Calls the non-public ScheduleWorker once through reflection instead of waiting for the
        // daily run, and awaits the Task it returns.
        await (Task)cleanup.GetType().GetMethod("ScheduleWorker", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(cleanup, null)!;
        await using (var context = t.Db.NewContext())
        {
            var logs = await context.ProxyKartenterminalLog.Select(l => l.Log).ToListAsync();
            // The old row is gone, while the recent tunnel entry is kept.
            Assert.DoesNotContain("alt", logs);
            Assert.Contains(logs, l => l.Contains("TCP Tunnel"));
        }

        // Resetting the proxy succeeds before the entry itself is deleted.
        Assert.Equal(HttpStatusCode.OK, (await t.Client.PostAsync("/KartenterminalProxy/ResetProxy", null)).StatusCode);
        Assert.Contains("gelöscht", Text(await t.PostAsync($"/KartenterminalProxy/DeleteProxyEntry?proxyid={proxyId}"), "message"));
    }
}
