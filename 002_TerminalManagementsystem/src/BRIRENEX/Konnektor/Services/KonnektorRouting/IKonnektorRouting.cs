using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

/// <summary>
/// Produktspezifischer Zugriff auf die Routingtabelle (Intranet-Routen) eines Konnektors.
/// </summary>
public interface IKonnektorRoutingApi
{
    bool Handles(string vendorId);
    Task<IReadOnlyList<KonnektorRoutingTableEntry>> GetRoutesAsync(Models.Konnektor konnektor);
    Task SetRoutesAsync(Models.Konnektor konnektor, IReadOnlyList<KonnektorRoutingTableEntry> routes);
}

/// <summary>
/// Liefert das Routing-API passend zum Konnektor.
/// </summary>
public interface IKonnektorRoutingApiResolver
{
    Task<IKonnektorRoutingApi> ForAsync(Models.Konnektor konnektor);
}

/// <summary>
/// Lesen und Schreiben der Routingtabelle eines Konnektors über seine Bezeichnung.
/// </summary>
public interface IKonnektorRoutingTableService
{
    Task<List<KonnektorRoutingTableEntry>> LoadAsync(string connectorName);
    Task SubmitAsync(string connectorName, List<KonnektorRoutingTableEntry> routes);
}
