/*
 * Finds a connector by its Bezeichnung, checks that it is marked LAN-online, then asks the
 * resolver for the vendor-specific routing adapter and passes route reads or writes on to it. Both
 * LoadAsync and SubmitAsync go through ResolveAsync, so an unknown or offline connector fails with
 * InvalidOperationException before any vendor lookup or device login.
 */
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

public class KonnektorRoutingTableService : IKonnektorRoutingTableService
{
    private readonly TMSContext _context;
    private readonly IKonnektorRoutingApiResolver _resolver;

    public KonnektorRoutingTableService(TMSContext context, IKonnektorRoutingApiResolver resolver)
    {
        _context = context;
        _resolver = resolver;
    }

    public async Task<List<KonnektorRoutingTableEntry>> LoadAsync(string connectorName)
    {
        var (konnektor, api) = await ResolveAsync(connectorName);
        var routes = await api.GetRoutesAsync(konnektor);
        // Copies the adapter's read-only list into a mutable List for the caller.
        return routes.ToList();
    }

    public async Task SubmitAsync(string connectorName, List<KonnektorRoutingTableEntry> routes)
    {
        var (konnektor, api) = await ResolveAsync(connectorName);
        // Both shown adapters replace the device's whole route list with these routes, so an empty
        // list clears every route.
        await api.SetRoutesAsync(konnektor, routes);
    }

    private async Task<(Models.Konnektor konnektor, IKonnektorRoutingApi api)> ResolveAsync(string connectorName)
    {
        // Matches the name exactly; if several connectors share a Bezeichnung, whichever row the
        // database returns first is used.
        var konnektor = await _context.Konnektor
            .FirstOrDefaultAsync(k => k.Bezeichnung == connectorName);
        if (konnektor == null)
        {
            throw new InvalidOperationException($"Konnektor '{connectorName}' wurde nicht gefunden.");
        }
        // Only the stored LANStatus flag is checked here, not live reachability; false stops the
        // call before the resolver runs.
        if (!konnektor.LANStatus)
        {
            throw new InvalidOperationException(
                $"Konnektor '{connectorName}' ist derzeit nicht erreichbar (LAN-Status offline).");
        }

        var api = await _resolver.ForAsync(konnektor);
        return (konnektor, api);
    }
}
