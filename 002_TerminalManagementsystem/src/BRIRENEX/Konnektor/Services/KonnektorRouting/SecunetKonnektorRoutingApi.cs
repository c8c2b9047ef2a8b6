/*
 * Reads and replaces the client intranet routes of a Secunet connector through a
 * CAPIBibliothekSecunet client. Every operation creates a new client with the timeout from
 * KonnektorApiTimeout, signs in with the connector's stored user and password, and reads the
 * current network settings first. Routes are mapped one to one between KonnektorRoutingTableEntry
 * and the vendor's network/nexthop tuple. A failed sign-in, read or update raises
 * InvalidOperationException, and the read and update errors include the client's reason phrase.
 */
using SecunetConnectorAPI.CAPIControllers;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

public class SecunetKonnektorRoutingApi : IKonnektorRoutingApi
{
    private readonly TMSContext _context;

    public SecunetKonnektorRoutingApi(TMSContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The resolver picks this adapter when the connector's stored vendor id equals the Secunet
    /// provider id exactly.
    /// </summary>
    public bool Handles(string vendorId) => vendorId == KonnektorProvider.getProviderIdSecunet();

    public async Task<IReadOnlyList<KonnektorRoutingTableEntry>> GetRoutesAsync(Models.Konnektor konnektor)
    {
        var capi = await ConnectAsync(konnektor);
        if (!await capi.ConnectorNetzwerkEinstellungenLesen())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.GetReasonPhrase(true)}");
        }

        var netzwerk = capi.GetConnectorNetzwerkEinstellungen();
        // Either the clientIntranetRoutes container or its route list may be missing; both cases
        // yield an empty result instead of a NullReferenceException.
        var routes = netzwerk.clientIntranetRoutes?.route ?? new System.Collections.Generic.List<APISecunetConnector.APIModel.CAPINetworkNextHopOptionalTuple>();
        return routes
            .Select(r => new KonnektorRoutingTableEntry { Network = r.network, NextHop = r.nexthop })
            .ToList();
    }

    public async Task SetRoutesAsync(Models.Konnektor konnektor, IReadOnlyList<KonnektorRoutingTableEntry> routes)
    {
        var capi = await ConnectAsync(konnektor);
        // The update is built from this read, so the read must succeed before anything is written.
        if (!await capi.ConnectorNetzwerkEinstellungenLesen())
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gelesen werden: {capi.GetReasonPhrase(true)}");
        }

        // Ganze Netzwerk-Konfiguration zurücklesen, nur die Routingtabelle tauschen, dann wieder schreiben.
        var netzwerk = capi.GetConnectorNetzwerkEinstellungen();
        // Creates the route container when the device reported none, so that the assignment below
        // does not dereference null.
        netzwerk.clientIntranetRoutes ??= new APISecunetConnector.APIModel.CAPIClientIntranetRoutes();
        // An empty routes list leaves an empty container rather than removing it.
        netzwerk.clientIntranetRoutes.route = routes
            .Select(r => new APISecunetConnector.APIModel.CAPINetworkNextHopOptionalTuple { network = r.Network, nexthop = r.NextHop })
            .ToList();
        if (!await capi.ConnectorNetzwerkEinstellungenAktualisieren(netzwerk))
        {
            throw new InvalidOperationException(
                $"Netzwerkeinstellungen des Konnektors '{konnektor.Bezeichnung}' konnten nicht gespeichert werden: {capi.GetReasonPhrase(true)}");
        }
    }

    private async Task<CAPIBibliothekSecunet> ConnectAsync(Models.Konnektor konnektor)
    {
        // Each call builds its own client and session, so nothing is shared between load and
        // submit.
        var capi = new CAPIBibliothekSecunet(konnektor.IPAddress, null);
        capi.CreateClient(await KonnektorApiTimeout.ResolveMsAsync(_context));
        // The third sign-in argument is passed as null here.
        if (!await capi.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort, null))
        {
            throw new InvalidOperationException($"Anmeldung am Konnektor '{konnektor.Bezeichnung}' fehlgeschlagen.");
        }

        return capi;
    }
}
