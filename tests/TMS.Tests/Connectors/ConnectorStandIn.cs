using System.Diagnostics;
using TMS.Tests.Support;

namespace TMS.Tests.Connectors;

/// <summary>
/// The connector stand-in (stubs/connector), started once for the test run on loopback addresses
/// of a network picked per run (so that runs side by side do not meet): .2 Secunet-type, .3
/// Rise-type, .4 KoCo-type, .5 eHex.
/// </summary>
public static class ConnectorStandIn
{
    private static readonly string Net = $"127.{Random.Shared.Next(1, 250)}.{Random.Shared.Next(1, 250)}.";
    public static readonly string Secunet = Net + "2", Rise = Net + "3", KoCo = Net + "4", EHex = Net + "5";

    public static string AddressOf(string vendor) => vendor switch { "SECUN" => Secunet, "RISEG" => Rise, "KOCOC" => KoCo, _ => EHex };
    public const string User = "admin", Password = "Konnektor1!";
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static Process? _process;

    public static async Task StartAsync()
    {
        await Gate.WaitAsync();
        try
        {
            _process ??= await ConnectorProcess.StartAsync($"{Secunet}=SECUN,{Rise}=RISEG,{KoCo}=KOCOC,{EHex}=EHEXP", EHex, 8500);
        }
        finally
        {
            Gate.Release();
        }
    }
}
