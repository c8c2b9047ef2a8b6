/*
 * Drives the WireGuard pages of the program started in its own namespace, end to end, and checks
 * each effect in up to four places: the JSON answers, the files in the namespace's wireguard
 * directory, the interfaces that wg reports and the database rows. The steps build on one another
 * in order. The interface from the wizard must exist before activation, and activation must happen
 * before the restart check. The third participant must be added before its export and the ZIP
 * listing.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using TMS.Tests.Support;

namespace TMS.Tests.WireGuard;

/// <summary>
/// The WireGuard jobs through the started program, inside a network namespace of the test's own
/// where wg-quick brings the interfaces up.
/// </summary>
public class WireGuardJobTests
{
    /// <summary>
    /// The status is asserted first, so a failed request stops the test here rather than in JSON
    /// parsing.
    /// </summary>
    private static async Task<JsonElement> JsonAsync(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Turns name/value pairs into an url-encoded form body; order is kept.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string, string)[] values) => new(values.Select(v => new KeyValuePair<string, string>(v.Item1, v.Item2)));

    /// <summary>
    /// Create an interface with the wizard, bring it up (and again at the program's next start), add a
    /// participant into the running tunnel,
    /// export a client configuration and the ZIP, take it down again and delete it.
    /// </summary>
    [Fact]
    public async Task CreateActivateAddParticipantExportAndDelete()
    {
        // await using disposes in reverse order, so the program and its namespace go before the
        // database.
        await using var db = await TmsDatabase.CreateAsync();
        await db.SetPasswordAsync("Admin", "Wg1Passwort");
        await using var program = await NetnsProgram.StartAsync(db);
        await program.LoginAsync("Admin", "Wg1Passwort");
        var client = program.Client;

        // The wizard form comes back as HTML in content and already carries the interface name
        // used throughout the test.
        var form = await JsonAsync(await client.PostAsync("/WireGuard/CreateWireGuardConfig", null));
        Assert.Contains("TMS-KT-WG0", form.GetProperty("content").GetString());

        // 80 lies outside 51820 to 51920, so validation fails with that range in its message.
        var wrongPort = await JsonAsync(await client.PostAsync("/WireGuard/ValidateListenPort", Form(("listenPort", "80"))));
        Assert.False(wrongPort.GetProperty("success").GetBoolean());
        Assert.Equal("Port muss zwischen 51820 und 51920 liegen.", wrongPort.GetProperty("error").GetString());

        // The wizard posts multipart form data; empty fields arrive as the text "null".
        var submit = new MultipartFormDataContent
        {
            { new StringContent("null"), "Target" },
            { new StringContent("2"), "AnzahlDerPeer" },
            { new StringContent("TMS-KT-WG0"), "configName" },
            { new StringContent("51820"), "serverPort" },
            { new StringContent("25"), "keepalive" },
            { new StringContent("null"), "serverPrivKey" },
            { new StringContent("127.0.0.1:51820"), "clientEndpoint" },
            { new StringContent("10.77.0.0/29"), "subnetz" },
            { new StringContent("false"), "subnetzverwaltung" }
        };
        var created = await JsonAsync(await client.PostAsync("/WireGuard/SubmitWireGuardConfig", submit));
        Assert.True(created.GetProperty("success").GetBoolean(), created.ToString());
        string conf = await File.ReadAllTextAsync(Path.Combine(program.ConfigDirectory, "TMS-KT-WG0.conf"));
        Assert.Contains("Address = 10.77.0.1/29", conf);
        Assert.Contains("AllowedIPs = 10.77.0.3/32", conf);

        // Activation must bring the interface up and also set Active in the database, which the
        // restart step depends on.
        var activated = await JsonAsync(await client.PostAsync("/WireGuard/ActivateWireGuard", Form(("configName", "TMS-KT-WG0"))));
        Assert.True(activated.GetProperty("isActive").GetBoolean(), activated.ToString());
        // wg show interfaces inside the namespace lists the name only if wg-quick brought it up
        // there.
        Assert.Contains("TMS-KT-WG0", await program.InNamespaceAsync("wg", "show", "interfaces"));
        await using (var context = db.NewContext())
            Assert.True((await context.WireguardConfiguration.SingleAsync()).Active);

        // As after a reboot: the interface is gone, the program's start brings the active one up again.
        await program.InNamespaceAsync("wg-quick", "down", "TMS-KT-WG0");
        // Restart only stops and starts the process, so the interface that is back afterwards must
        // come from the program's own start.
        await program.RestartAsync();
        Assert.Contains("TMS-KT-WG0", await program.InNamespaceAsync("wg", "show", "interfaces"));
        await program.LoginAsync("Admin", "Wg1Passwort");

        var added = await JsonAsync(await client.PostAsync("/WireGuard/SubmitTeilnehmerHinzufuegen", Form(("configName", "TMS-KT-WG0"), ("anzahl", "1"))));
        Assert.Contains("in den laufenden Tunnel übernommen", added.GetProperty("message").GetString());
        Assert.Contains("10.77.0.4/32", await program.InNamespaceAsync("wg", "show", "TMS-KT-WG0", "allowed-ips"));

        int id;
        // The export action takes the terminal's id, so it is looked up by the P3 name.
        await using (var context = db.NewContext())
            id = (await context.WireGuardKartenterminal.SingleAsync(k => k.Name == "TMS-KT-WG0_P3")).WireGuardKartenterminalId;
        var export = await JsonAsync(await client.GetAsync($"/WireGuard/ExportWireGuardClientConfigFunction?wireguardKartenterminalConfigId={id}"));
        // The client file arrives base64-encoded; its Address and Endpoint come from the values
        // the wizard received.
        string clientConf = Encoding.UTF8.GetString(Convert.FromBase64String(export.GetProperty("fileContentBase64").GetString()));
        Assert.Contains("Address = 10.77.0.4/32", clientConf);
        Assert.Contains("Endpoint = 127.0.0.1:51820", clientConf);

        var download = await JsonAsync(await client.GetAsync("/WireGuard/DownloadConfig?configName=TMS-KT-WG0"));
        using (var zip = new ZipArchive(new MemoryStream(download.GetProperty("fileContent").GetBytesFromBase64())))
        {
            // The ZIP holds the server file plus one file per participant; sorting ordinally gives
            // a stable comparison.
            Assert.Equal(new[] { "TMS-KT-WG0.conf", "TMS-KT-WG0_P1.conf", "TMS-KT-WG0_P2.conf", "TMS-KT-WG0_P3.conf" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            using var reader = new StreamReader(zip.GetEntry("TMS-KT-WG0.conf")!.Open());
            // The server file begins with the subnet header line.
            Assert.StartsWith("# TMS-Subnetz: 10.77.0.0/29", await reader.ReadToEndAsync());
        }

        // Deletion must take the interface down, remove its file and clear both tables, including
        // the participants.
        var deleted = await JsonAsync(await client.PostAsync("/WireGuard/DeleteWireGuardConfig", Form(("configName", "TMS-KT-WG0"))));
        Assert.True(deleted.GetProperty("success").GetBoolean(), deleted.ToString());
        Assert.DoesNotContain("TMS-KT-WG0", await program.InNamespaceAsync("wg", "show", "interfaces"));
        Assert.False(File.Exists(Path.Combine(program.ConfigDirectory, "TMS-KT-WG0.conf")));
        await using (var context = db.NewContext())
        {
            Assert.Empty(await context.WireguardConfiguration.ToListAsync());
            Assert.Empty(await context.WireGuardKartenterminal.ToListAsync());
        }
    }
}
