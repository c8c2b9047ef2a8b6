/*
 * Reads and replaces the intranet route list of a Rise connector through a CAPIBibliothekRise
 * client. Each call opens a fresh client with the configured timeout, logs in with the connector's
 * stored credentials and fetches the full network configuration. A write changes only
 * ANLW_LEKTR_INTRANET_ROUTES in that fetched configuration and sends the whole object back, so the
 * other settings keep the values the device reported. A failed login, read or write raises
 * InvalidOperationException.
 */
using RiseConnector.CAPIControllers;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

public class RiseKonnektorRoutingApi : IKonnektorRoutingApi
{
    private readonly TMSContext _context;

    public RiseKonnektorRoutingApi(TMSContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The resolver selects this adapter when the vendor id stored for the connector equals the
    /// Rise provider id exactly.
    /// </summary>
    public bool Handles(string vendorId) => vendorId == KonnektorProvider.getProviderIdRise();

    public async Task<IReadOnlyList<KonnektorRoutingTableEntry>> GetRoutesAsync(Models.Konnektor konnektor)
    {
        var capi = await ConnectAsync(konnektor);
        if (!await capi.NetzkonfigurationAbruf())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.getReasonPhrase(true)}");
        }

        var netzwerk = capi.getNetzwerkkonfigration();
        // A configuration with no route list is treated as having no routes, so the result is an
        // empty list rather than an error.
        var routes = netzwerk.ANLW_LEKTR_INTRANET_ROUTES ?? new System.Collections.Generic.List<RiseConnector.APIModel.CAPIJsonRiseIntranetRoute>();
        return routes
            .Select(r => new KonnektorRoutingTableEntry { Network = r.networkSegment, NextHop = r.nextHop })
            .ToList();
    }

    public async Task SetRoutesAsync(Models.Konnektor konnektor, IReadOnlyList<KonnektorRoutingTableEntry> routes)
    {
        var capi = await ConnectAsync(konnektor);
        // The read is required before writing because the save sends the configuration object from
        // this read, with only its routes swapped.
        if (!await capi.NetzkonfigurationAbruf())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.getReasonPhrase(true)}");
        }

        var netzwerk = capi.getNetzwerkkonfigration();
        // Each entry maps Network to networkSegment and NextHop to nextHop without checks; the
        // previous list is discarded.
        netzwerk.ANLW_LEKTR_INTRANET_ROUTES = routes
            .Select(r => new RiseConnector.APIModel.CAPIJsonRiseIntranetRoute { networkSegment = r.Network, nextHop = r.NextHop })
            .ToList();

        if (!await capi.NetzkonfigurationAendern(netzwerk))
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gespeichert werden: {capi.getReasonPhrase(true)}");
        }
    }

    private async Task<CAPIBibliothekRise> ConnectAsync(Models.Konnektor konnektor)
    {
        // A new client is built on every call, so loading and submitting each log in separately.
        var capi = new CAPIBibliothekRise(konnektor.IPAddress, null);
        capi.CreateClient(await KonnektorApiTimeout.ResolveMsAsync(_context));
        // Unlike the read and write errors, this message carries no reason phrase from the client.
        if (!await capi.Login(konnektor.Benutzer, konnektor.Passwort))
        {
            throw new InvalidOperationException($"Anmeldung am Konnektor '{konnektor.Bezeichnung}' fehlgeschlagen.");
        }

        return capi;
    }
}
