using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

/// <summary>
/// Löst den produktspezifischen Routing-API-Adapter für einen Konnektor anhand seiner Vendor-ID auf.
/// </summary>
public class KonnektorRoutingApiResolver : IKonnektorRoutingApiResolver
{
    private readonly TMSContext _context;
    private readonly IEnumerable<IKonnektorRoutingApi> _apis;

    public KonnektorRoutingApiResolver(TMSContext context, IEnumerable<IKonnektorRoutingApi> apis)
    {
        _context = context;
        _apis = apis;
    }

    /// <summary>
    /// Liefert das passende Routing-API für den Konnektor.
    /// </summary>
    /// <param name="konnektor"></param>
    /// <returns></returns>
    public async Task<IKonnektorRoutingApi> ForAsync(Models.Konnektor konnektor)
    {
        var vendorId = await _context.KonnektorProduktInfo
            .Where(p => p.KonnektorId == konnektor.KonnektorId)
            .Select(p => p.ProductVendorID)
            .FirstOrDefaultAsync();

        // The first registered adapter whose Handles accepts the ID wins, so registration order
        // decides if two adapters claim the same ID. Without a product info row, vendorId is null
        // and is passed on as such.
        var api = _apis.FirstOrDefault(a => a.Handles(vendorId));
        if (api == null)
        {
            throw new NotSupportedException(
                $"Kein Routing-API für den Konnektor-Typ '{vendorId}' vorhanden.");
        }

        return api;
    }
}
