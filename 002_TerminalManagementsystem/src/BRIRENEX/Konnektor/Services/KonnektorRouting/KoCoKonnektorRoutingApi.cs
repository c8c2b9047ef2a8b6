/*
 * Reads and replaces the intranet route list of a KoCo connector through a CAPIBibliothekKoCo
 * client. Each public call opens its own client through ConnectAsync, which sets the timeout and
 * logs in, and then fetches the full network configuration. GetRoutesAsync maps that
 * configuration's route entries to KonnektorRoutingTableEntry. SetRoutesAsync swaps in the new
 * list and sends the whole configuration back. A failed login, read or write raises
 * InvalidOperationException naming the connector's Bezeichnung.
 */
using KoCoConnector.CAPIControllers;
using KoCoConnector.APIModel;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

public class KoCoKonnektorRoutingApi : IKonnektorRoutingApi
{
    private readonly TMSContext _context;

    public KoCoKonnektorRoutingApi(TMSContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The string comparison is ordinal and case-sensitive, so only an exact match of the KoCo
    /// provider id selects this implementation.
    /// </summary>
    public bool Handles(string vendorId) => vendorId == KonnektorProvider.getProviderIdKoCo();

    public async Task<IReadOnlyList<KonnektorRoutingTableEntry>> GetRoutesAsync(Models.Konnektor konnektor)
    {
        var capi = await ConnectAsync(konnektor);
        if (!await capi.NetzkonfigurationAbruf())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.GetReasonPhrase(true)}");
        }

        var netzwerk = capi.GetNetzwerkkonfigration();
        // A configuration without a route list yields an empty result instead of null.
        var routes = netzwerk.ANLW_LEKTR_INTRANET_ROUTES ?? new List<ANLW_LEKTR_INTRANET_ROUTE>();
        return routes
            .Select(r => new KonnektorRoutingTableEntry { Network = r.SEGMENT, NextHop = r.HOP })
            .ToList();
    }

    public async Task SetRoutesAsync(Models.Konnektor konnektor, IReadOnlyList<KonnektorRoutingTableEntry> routes)
    {
        var capi = await ConnectAsync(konnektor);
        if (!await capi.NetzkonfigurationAbruf())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.GetReasonPhrase(true)}");
        }

        // The current configuration is fetched first so that only the route list changes; the
        // other settings go back in the same object that was read.
        var netzwerk = capi.GetNetzwerkkonfigration();
        // An empty routes argument writes an empty list, so it removes every intranet route.
        netzwerk.ANLW_LEKTR_INTRANET_ROUTES = routes
            .Select(r => new ANLW_LEKTR_INTRANET_ROUTE { SEGMENT = r.Network, HOP = r.NextHop })
            .ToList();

        // KoCo answers a refused change with OK=false and its reason in MESSAGE.
        if (!await capi.NetzkonfigurationAendern(netzwerk) || !capi.GetOkResponse().OK)
        {
            // The reason phrase is shown first, and the response's MESSAGE is used only when that
            // phrase is null.
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gespeichert werden: {capi.GetReasonPhrase(true) ?? capi.GetOkResponse()?.MESSAGE}");
        }
    }

    private async Task<CAPIBibliothekKoCo> ConnectAsync(Models.Konnektor konnektor)
    {
        var capi = new CAPIBibliothekKoCo(konnektor.IPAddress, null);
        // The timeout is resolved again for every connection, so a changed parameter takes effect
        // on the next call.
        capi.CreateClient(await KonnektorApiTimeout.ResolveMsAsync(_context));
        if (!await capi.Login(konnektor.Benutzer, konnektor.Passwort))
        {
            throw new InvalidOperationException($"Anmeldung am Konnektor '{konnektor.Bezeichnung}' fehlgeschlagen.");
        }

        return capi;
    }
}
