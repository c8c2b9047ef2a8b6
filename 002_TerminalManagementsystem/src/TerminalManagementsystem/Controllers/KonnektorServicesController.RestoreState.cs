/*
 * Passes a connector's workplace and card terminal assignment to a vendor-specific setter, chosen
 * by the vendor ID in the connector's product info. It also declares private holder types for
 * backup contents, card terminal rows and backup metadata, and a static thread-safe dictionary of
 * such state. That dictionary is shared by every request and controller instance.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Ordnet die Kartenterminals den Arbeitsplätzen des Konnektors zu.
        /// </summary>
        /// <param name="kon">Konnektor Name</param>
        /// <param name="workplacesString">JSON String der Arbeitsplätze und der Kartenterminals dazu</param>
        /// <returns>Wird ein JSON Objekt mit der Message und der Errormessage zurück gegeben.</returns>
        public async Task<JsonResult> AssociateKtsToWorkplaces(string kon, string workplacesString)
        {
            string errormessage = null;
            string message = null;

            // The connector is found by its Bezeichnung, not by ID; if several rows share the
            // name, the first one returned is used.
            var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
            
            if (konnektor != null)
            {
                var konnektorProduktInfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                if (konnektorProduktInfo != null)
                {
                    // Deserialization runs before the vendor check, so malformed JSON throws a
                    // JsonException even for vendors that would not be handled.
                    var workplaces = JsonSerializer.Deserialize<List<GetWorkplaces>>(workplacesString);
                    // Secunet
                    if (konnektorProduktInfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || 
                        konnektorProduktInfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                    {
                        (message, errormessage) = await SetWorkplacesForSecunetKonnektor(konnektor, workplaces);
                    }
                    else if (konnektorProduktInfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                    {
                        (message, errormessage) = await SetWorkplacesForRiseKonnektor(konnektor, workplaces);
                    }
                    else if (konnektorProduktInfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                    {
                        (message, errormessage) = await SetWorkplacesForKoCoKonnektor(konnektor, workplaces);
                    }
                }
                else
                {
                    // When an error is set here, message stays null, so the client can tell
                    // failure from success by which field is filled.
                    errormessage = "Keine Produktinformation zum Konnektor " + konnektor.Bezeichnung + " gefunden!";
                }
            }
            else
            {
                errormessage = "Der Konnektor " + kon + " wurde nicht in der Konnektortabelle gefunden!";
            }

            // If the vendor ID matches none of the branches, both fields are null and nothing is
            // assigned.
            return Json(new { errormessage, message });
        }

        /// <summary>
        /// The dictionary is static, so entries outlive the request that created them and are
        /// visible to all users until removed.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, RestoreState> _restoreStates = new();

        private class RestoreState
        {
            public string Password;
            public string Vendor = "";
            public bool CanApply;
            public DateTime GeprueftUtc;
            public byte[] BackupFile = Array.Empty<byte>();
            public List<string> CardTerminalIds = new();
            public string Dateityp = "";
            /// <summary>
            /// Starts at -1 rather than 0, so an unset count can be told apart from a backup that
            /// holds zero terminals.
            /// </summary>
            public int BackupKtAnzahl = -1;
            public List<string> BackupKtMacs = new();

            public string Ticket = "";
            public string KoCoCfgReference;
            public string KoCoFingerprint;
            public List<string> KoCoCtIds = new();
            public List<string> KoCoVorschauCtIds = new();
        }

        private class RestoreKtZeile
        {
            public string Value = "";
            public string Name = "";
            public string Kennung = "";
            public string MacAdresse = "";
            public string Netz = "";
        }

        /// <summary>
        /// Metadaten eines Backups.
        /// </summary>
        private class BackupMetadaten
        {
            public DateTime? ErstelltUtc;
            public string Signatur;
            public bool Signiert;
            public string Verschluesselung;
            public string Schluesselschutz;
            public string EmpfaengerKennung;
            /// <summary>
            /// Starts at -1 like BackupKtAnzahl, keeping "not set" separate from a real count of
            /// zero.
            /// </summary>
            public int EmpfaengerAnzahl = -1;
        }
    }
}
