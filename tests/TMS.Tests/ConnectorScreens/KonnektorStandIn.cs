using System.Diagnostics;
using TMS.Tests.Support;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// An own process of the connector stand-in (stubs/connector) for these tests, on loopback
/// addresses of a network picked per run: .2 Secunet-type, .3 Rise-type, .4 KoCo-type, .6 Rise-type
/// for the terminal tests (which remove its terminal). Its own, so that device state changed
/// here meets no other part's tests; the classes that use it share one collection and run in turn.
/// </summary>
public static class KonnektorStandIn
{
    private static readonly string Net = $"127.{Random.Shared.Next(1, 250)}.{Random.Shared.Next(1, 250)}.";
    public static readonly string Secunet = Net + "2", Rise = Net + "3", KoCo = Net + "4", RiseTerminals = Net + "6";
    public const string Benutzer = "admin", Passwort = "Konnektor1!";
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static Process? _process;

    public static async Task StartAsync()
    {
        await Gate.WaitAsync();
        try
        {
            _process ??= await ConnectorProcess.StartAsync($"{Secunet}=SECUN,{Rise}=RISEG,{KoCo}=KOCOC,{RiseTerminals}=RISEG", KoCo, 9443);
        }
        finally
        {
            Gate.Release();
        }
    }
}
