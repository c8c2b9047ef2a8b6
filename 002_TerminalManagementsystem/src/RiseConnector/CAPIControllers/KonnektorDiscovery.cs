/*
 * Returns a connector's vendor ID from its product info and, when none exists, records the
 * connector once in the JSON list with a hint.
 */
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Models;

namespace RiseConnectorAPI
{
    /// <summary>
    /// Ermittelt den Anbieter (ProductVendorID) eines Konnektors aus seinen Produktinformationen.
    /// </summary>
    public class KonnektorDiscovery
    {
        public string GetKonnektorProvider(List<JSONKonnektor> jsonKonnektorList, List<KonnektorProduktInfo>? konnektorProduktInfos, Konnektor konnektor)
        {
            // Takes the vendor ID of the first product info for this connector; a null list or no
            // match yields null.
            var vendorId = konnektorProduktInfos?.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefault();
            if (string.IsNullOrEmpty(vendorId))
            {
                // Entries are deduplicated by Bezeichnung, so repeated calls for the same
                // connector add only one hint entry.
                if (!jsonKonnektorList.Any(j => j.KonnektorBezeichnung == konnektor.Bezeichnung))
                {
                    jsonKonnektorList.Add(new JSONKonnektor
                    {
                        KonnektorName = konnektor.Konnektorname,
                        KonnektorBezeichnung = konnektor.Bezeichnung,
                        IPAddress = konnektor.IPAddress,
                        Hint = "Der Anbieter des Konnektors ist nicht bekannt (keine Produktinformationen)."
                    });
                }
                // An empty string tells callers the vendor is unknown.
                return string.Empty;
            }
            return vendorId;
        }
    }
}
