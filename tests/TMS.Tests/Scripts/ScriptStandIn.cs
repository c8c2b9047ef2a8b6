/*
 * Starts the card-terminal stub on two fixed loopback addresses, building it first if its DLL is
 * missing, then creates a database with the Admin password set and both terminals linked to one
 * group. StartAsync returns the terminal and group ids; DisposeAsync removes the database and
 * waits for the stub to exit.
 */
using System.Diagnostics;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TMS.Tests.Support;

namespace TMS.Tests.Scripts;

/// <summary>
/// With parallelization disabled this collection does not run alongside other collections while its
/// stub holds the fixed addresses.
/// </summary>
[CollectionDefinition("Skript-Kartenterminals", DisableParallelization = true)]
public class SkriptKartenterminalCollection { }

/// <summary>
/// The card-terminal stand-in (stubs/cardterminal) on addresses of its own: Cherry 127.0.0.94,
/// Orga 127.0.0.95; a fresh database with both terminals in the group "Praxis".
/// </summary>
public sealed class ScriptStandIn : IAsyncDisposable
{
    /// <summary>
    /// Fixed addresses, unlike the per-run prefixes of the monitoring tests; the card-check service
    /// gets the host ending in 96, port 8080.
    /// </summary>
    public const string CherryIp = "127.0.0.94", OrgaIp = "127.0.0.95";
    private readonly Process _stub;
    public TmsDatabase Db { get; private set; }
    public int CherryId { get; private set; }
    public int OrgaId { get; private set; }
    public int GruppeId { get; private set; }

    private ScriptStandIn(Process stub) { _stub = stub; }

    public static async Task<ScriptStandIn> StartAsync()
    {
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var project = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "cardterminal");
        var dll = Path.Combine(project, "bin", configuration, "net10.0", "CardTerminalStub.dll");
        // A missing stub DLL triggers a build of the stub project in the same configuration; the
        // project path is quoted so spaces survive.
        if (!File.Exists(dll))
        {
            using var build = Process.Start("dotnet", $"build \"{project}\" -c {configuration}")!;
            await build.WaitForExitAsync();
        }
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in new[] { dll, "--cherry", CherryIp, "--orga", OrgaIp, "--cardcheck", "127.0.0.96:8080" }) info.ArgumentList.Add(a);
        var stub = Process.Start(info)!;
        var started = new TaskCompletionSource();
        stub.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Stand-in") == true) started.TrySetResult(); };
        stub.BeginOutputReadLine();
        stub.BeginErrorReadLine();
        await started.Task.WaitAsync(TimeSpan.FromSeconds(30));

        var t = new ScriptStandIn(stub) { Db = await TmsDatabase.CreateAsync() };
        await t.Db.SetPasswordAsync("Admin", "Richtig1Passwort");
        await using var context = t.Db.NewContext();
        var gruppe = new Gruppe { Gruppenname = "Praxis", Gruppentyp = "Kartenterminal" };
        context.Gruppe.Add(gruppe);
        var cherry = Terminal(CherryIp, "KT-Cherry", "00:1B:B5:00:00:94", MACAddress.getProviderCherry());
        var orga = Terminal(OrgaIp, "KT-Orga", "00:0D:F8:00:00:95", MACAddress.getProviderWorldline());
        context.Kartenterminal.AddRange(cherry, orga);
        // Saving assigns the ids the link rows below need.
        await context.SaveChangesAsync();
        context.KartenterminalGruppe.AddRange(new KartenterminalGruppe { GruppeId = gruppe.GruppeId, KartenterminalId = cherry.KartenterminalId },
                                              new KartenterminalGruppe { GruppeId = gruppe.GruppeId, KartenterminalId = orga.KartenterminalId });
        await context.SaveChangesAsync();
        (t.CherryId, t.OrgaId, t.GruppeId) = (cherry.KartenterminalId, orga.KartenterminalId, gruppe.GruppeId);
        return t;
    }

    /// <summary>
    /// Terminal rows share user, password and MandantId -1, with an empty SMC-B PIN.
    /// </summary>
    private static Kartenterminal Terminal(string ip, string name, string mac, string hersteller) => new()
    {
        MandantId = -1, SICCTName = name, MacAdresse = mac, IpAdresse = ip, SerialNumber = "", ActiveInterface = "ethernet", SmcbPin = "",
        Benutzer = "admin", Passwort = "12345678", Version = "", Hersteller = hersteller, ErreichbarkeitStartzeit = DateTime.Now
    };

    public async ValueTask DisposeAsync()
    {
        await Db.DisposeAsync();
        // The stub tree is killed only if still running and then waited on, so it has exited
        // before disposal returns.
        if (!_stub.HasExited)
        {
            _stub.Kill(entireProcessTree: true);
            await _stub.WaitForExitAsync();
        }
        _stub.Dispose();
    }
}
