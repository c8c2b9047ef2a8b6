using System.Diagnostics;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Terminals;

/// <summary>The tests of this folder share the stand-in's fixed addresses, so they run one after another.</summary>
[CollectionDefinition("Kartenterminals", DisableParallelization = true)]
public class KartenterminalCollection { }

/// <summary>
/// A fresh stand-in (stubs/cardterminal) per test: Cherry terminal on 127.0.0.21, Orga terminal on
/// 127.0.0.22, card-check service on http://127.0.0.23:8080; plus the program with its own
/// database, the two terminals as managed Kartenterminal rows and the Admin logged in; on request a
/// second Cherry terminal on 127.0.0.24 (the Orga stand-in then numbers itself 3).
/// </summary>
public sealed class TerminalStandIn : IAsyncDisposable
{
    public const string CherryIp = "127.0.0.21", CherryName = "ORS1-0001";
    public const string OrgaIp = "127.0.0.22", OrgaName = "ORGA6141-0002";
    public const string Cherry2Ip = "127.0.0.24", Cherry2Name = "ORS1-0002";

    private readonly Process _stub;
    /// <summary>
    /// Db and Program stay null until StartProgramAsync sets them, which is why DisposeAsync checks
    /// them for null after a failed start.
    /// </summary>
    public TmsDatabase Db { get; private set; } = null!;
    public TmsProgram Program { get; private set; } = null!;
    public int CherryId { get; private set; }
    public int OrgaId { get; private set; }
    /// <summary>
    /// Stays 0 unless both managed and secondCherry were requested.
    /// </summary>
    public int Cherry2Id { get; private set; }
    public HttpClient Client => Program.Client;

    private TerminalStandIn(Process stub) { _stub = stub; }

    public static async Task<TerminalStandIn> StartAsync(string boardingInterval = "-300", bool managed = true, bool secondCherry = false)
    {
        // The fixed addresses are taken while another run of these tests holds them: wait for them.
        var until = DateTime.UtcNow.AddMinutes(5);
        while (true)
        {
            var (stub, output) = await StartStubAsync(secondCherry);
            if (!stub.HasExited)
            {
                var t = new TerminalStandIn(stub);
                try
                {
                    await t.StartProgramAsync(boardingInterval, managed, secondCherry);
                }
                catch
                {
                    await t.DisposeAsync();
                    throw;
                }
                return t;
            }
            if (!output.Contains("address already in use") || DateTime.UtcNow > until)
                throw new InvalidOperationException("Stand-in beendet:\n" + output);
            await Task.Delay(2000);
        }
    }

    private static async Task<(Process, string)> StartStubAsync(bool secondCherry)
    {
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var dll = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "cardterminal", "bin", configuration, "net10.0", "CardTerminalStub.dll");
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        // With secondCherry both Cherry addresses go comma-joined into the single --cherry
        // argument.
        foreach (var a in new[] { dll, "--cherry", secondCherry ? CherryIp + "," + Cherry2Ip : CherryIp, "--orga", OrgaIp, "--cardcheck", "127.0.0.23:8080" }) info.ArgumentList.Add(a);
        var stub = Process.Start(info)!;
        var started = new TaskCompletionSource();
        var output = new StringBuilder();
        stub.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); if (e.Data?.Contains("Stand-in") == true) started.TrySetResult(); };
        stub.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        stub.EnableRaisingEvents = true;
        // An early exit also completes the wait, so a crash is seen without waiting for the
        // timeout.
        stub.Exited += (_, _) => started.TrySetResult();
        stub.BeginOutputReadLine();
        stub.BeginErrorReadLine();
        // Throws a TimeoutException when neither signal arrives within 30 seconds.
        await started.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The parameterless WaitForExit also waits for the redirected output to be drained, so the
        // returned text holds the last lines.
        if (stub.HasExited) stub.WaitForExit();
        lock (output) return (stub, output.ToString());
    }

    private async Task StartProgramAsync(string boardingInterval, bool managed, bool secondCherry)
    {
        var t = this;
        t.Db = await TmsDatabase.CreateAsync();
        await t.Db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using (var context = t.Db.NewContext())
        {
            await Parameters.SetParameter(context, "BoardingInterval", boardingInterval);
            await Parameters.SetParameter(context, "TMSDiscoveryPort", "4743");
            var subnet = new Subnet { CIDR = "127.0.0.16/28", OwnIpAddress = "127.0.0.1", MandantId = -1, StandardAdminPin = "12345678", Active = !managed };
            context.Subnet.Add(subnet);
            await context.SaveChangesAsync();
            if (managed)
            {
                // Terminal rows exist only when managed; the provider string from MACAddress is
                // stored as Hersteller.
                t.CherryId = await AddTerminal(context, subnet, CherryIp, CherryName, "00:1B:B5:00:00:01", MACAddress.getProviderCherry());
                t.OrgaId = await AddTerminal(context, subnet, OrgaIp, OrgaName, "00:0D:F8:00:00:02", MACAddress.getProviderWorldline());
                if (secondCherry) t.Cherry2Id = await AddTerminal(context, subnet, Cherry2Ip, Cherry2Name, "00:1B:B5:00:00:02", MACAddress.getProviderCherry());
            }
        }
        t.Program = await TmsProgram.StartAsync(t.Db, new Dictionary<string, string>
        {
            ["CardCheck:KmsUrl"] = "http://127.0.0.23:8080/KMS/Checkcard",
            ["CardCheck:CmsUrl"] = "http://127.0.0.23:8080/cms/card/check"
        });
        var login = await t.Program.LoginAsync("Admin", "Richtig1Passwort");
        // A successful login answers with a redirect, so any other status fails the start.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, login.StatusCode);
    }

    private static async Task<int> AddTerminal(TMSContext context, Subnet subnet, string ip, string name, string mac, string hersteller)
    {
        // The Boarding row is saved first so that its generated BoardingId can be referenced by
        // the Kartenterminal row.
        var boarding = new Boarding { SubnetId = subnet.SubnetId, IpAdresse = ip, SICCTName = name, MacAdresse = mac, Hersteller = hersteller, Benutzer = "admin", Passwort = "12345678", FirstOnline = DateTime.Now, AlreadyImported = true };
        context.Boarding.Add(boarding);
        await context.SaveChangesAsync();
        // As Boarding/Import writes the row: no SMC-B PIN.
        var kt = new Kartenterminal { BoardingId = boarding.BoardingId, MandantId = -1, SICCTName = name, MacAdresse = mac, IpAdresse = ip, SerialNumber = "", ActiveInterface = "ethernet", Benutzer = "admin", Passwort = "12345678", Version = "", Hersteller = hersteller, ErreichbarkeitStartzeit = DateTime.Now };
        context.Kartenterminal.Add(kt);
        await context.SaveChangesAsync();
        // The id is filled in by SaveChangesAsync above.
        return kt.KartenterminalId;
    }

    /// <summary>Posts a form to an action of the program and returns its JSON answer.</summary>
    public async Task<JsonElement> PostAsync(string path, params (string key, string value)[] form)
    {
        // EnsureSuccessStatusCode throws on a non-success status, so callers only ever get the
        // JSON of successful calls.
        var response = await Client.PostAsync(path, new FormUrlEncodedContent(form.Select(f => KeyValuePair.Create(f.key, f.value))));
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>An action of KartenterminalDetails for the Cherry (true) or the Orga terminal.</summary>
    public Task<JsonElement> Kt(bool cherry, string action, params (string key, string value)[] form) =>
        PostAsync("/KartenterminalDetails/" + action, new[] { ("ipAddress", cherry ? CherryIp : OrgaIp), ("deviceName", cherry ? CherryName : OrgaName) }.Concat(form).ToArray());

    /// <summary>
    /// Sends a multipart form with ipAddress, deviceName and the file part named "file", for the
    /// Cherry or the Orga terminal.
    /// </summary>
    public async Task<JsonElement> UploadAsync(string path, bool cherry, string fileName, byte[] content, string contentType = "application/octet-stream")
    {
        using var form = new MultipartFormDataContent();
        form.Add(new StringContent(cherry ? CherryIp : OrgaIp), "ipAddress");
        form.Add(new StringContent(cherry ? CherryName : OrgaName), "deviceName");
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
        form.Add(file, "file", fileName);
        var response = await Client.PostAsync(path, form);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public async Task<List<string>> HistoryAsync(int kartenterminalId)
    {
        await using var context = Db.NewContext();
        // A new context per call reads the rows as they are now; ordering by KThistorieId gives
        // the actions in id order.
        return await context.Kartenterminalhistorie.Where(h => h.KartenterminalId == kartenterminalId).OrderBy(h => h.KThistorieId).Select(h => h.Aktion).ToListAsync();
    }

    /// <summary>
    /// Returns "" when the property is missing or is not a string, for example a number or null.
    /// </summary>
    public static string Text(JsonElement json, string name) => json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";

    public async ValueTask DisposeAsync()
    {
        // The program is disposed before the database it uses.
        if (Program != null) await Program.DisposeAsync();
        if (Db != null) await Db.DisposeAsync();
        if (!_stub.HasExited)
        {
            _stub.Kill(entireProcessTree: true);
            await _stub.WaitForExitAsync();
        }
        _stub.Dispose();
    }
}
