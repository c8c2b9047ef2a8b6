/*
 * Reboots every connector in the group that an event action targets and reports the outcome as one
 * event result. Connectors are loaded through the group's membership rows, and each one is
 * rebooted by the routine for its vendor. Each connector's success or failure message is collected
 * as a status entry. An empty group is reported as a single status entry that explains it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TerminalManagementsystem.Controllers;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;
using static System.Net.Mime.MediaTypeNames;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Returns the event result and a flag that is true when there was something to report:
        /// either the empty-group notice, or at least one connector whose vendor lookup completed.
        /// </summary>
        private async Task<(JSONEventResult, bool)> GetTaskKonnektorReboot(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool exists = false;
            List<JSONKonnektor> jSONKonnektors = new List<JSONKonnektor>();
            // Selects connectors whose ID appears in a KonnektorGruppe row for this action's
            // group, where that group's type is "Konnektor". The result is sorted by Bezeichnung,
            // so status entries follow name order.
            List<Konnektor.Models.Konnektor> konnektors = await _dbcontext.Konnektor.Where(k => (from g in _dbcontext.KonnektorGruppe where g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId select g.KonnektorId).Contains(k.KonnektorId)).OrderBy(k => k.Bezeichnung).ToListAsync();
            if (konnektors.Count == 0)
            {
                // Uses the loaded navigation property if there is one; otherwise it queries the
                // group name, and falls back to an empty string if the group row is missing.
                string? Gruppenname = ereignisaktion.Gruppe?.Gruppenname;
                if (Gruppenname == null)
                {
                    Gruppenname = await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                }
                string Beschreibung = $"Derzeit sind keine Konnektoren in dieser Gruppe {Gruppenname} enthalten.";
                string Empfehlung = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {Gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // The status entry has no connector, so the report still holds one entry that says
                // the group is empty.
                jSONKonnektors.Add(SetKonnektorStatus(null, null, Empfehlung, Beschreibung));
                exists = true;
            }
            else
            {
                //timeout
                int KonnektorAPITimeout = 30000;
                // Reads the configured timeout with 30000 as its default; a value that does not
                // parse as an integer keeps 30000.
                string? Timeout = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", KonnektorAPITimeout.ToString(), KonnektorAPITimeout.ToString());
                int t;
                if (int.TryParse(Timeout, out t))
                {
                    KonnektorAPITimeout = t;
                }

                //existierende Events ermitteln
                List<Ereignishistorie> ereignishistorien = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

                //Konnektoren neu starten
                foreach (Konnektor.Models.Konnektor konnektor in konnektors)
                {
                    try
                    {
                        string? Empfehlung = null;
                        string? Beschreibung = null;
                        // The vendor ID from the first product-info row picks the reboot routine;
                        // a connector without product info gets null and falls through to the
                        // unknown-vendor case.
                        string? ProviderID = await _dbcontext.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                        // This is set before the vendor dispatch, so the flag is true even if the
                        // reboot itself throws.
                        exists = true;
                        TerminalManagementsystem.Controllers.KonnektorServicesController KonnektorServices = new TerminalManagementsystem.Controllers.KonnektorServicesController(_dbcontext, _configuration);
                        // Secunet and eHex connectors share the same reboot routine.
                        if ((ProviderID == KonnektorProvider.getProviderIdSecunet()) || (ProviderID == KonnektorProvider.getProviderIdeHex()))
                        {
                            (Beschreibung, Empfehlung) = await KonnektorServices.RebootSecunetKonnektor(konnektor);
                        }
                        else if (ProviderID == KonnektorProvider.getProviderIdRise())
                        {
                            (Beschreibung, Empfehlung) = await KonnektorServices.RebootRiseKonnektor(konnektor);
                        }
                        else if (ProviderID == KonnektorProvider.getProviderIdKoCo())
                        {
                            (Beschreibung, Empfehlung) = await KonnektorServices.RebootKoCoKonnektor(konnektor);
                        }
                        else
                        {
                            // Leaving Beschreibung null here sends this connector down the failure
                            // path below.
                            Empfehlung = "Der Hersteller des Konnektors ist unbekannt, ein Neustart ist nicht möglich.";
                        }
                        // An empty recommendation from the reboot routine means success, and the
                        // routine's description becomes the status text.
                        if (string.IsNullOrEmpty(Empfehlung))
                        {
                            jSONKonnektors.Add(SetKonnektorStatus(konnektor, null, Beschreibung, null));
                        }
                        else
                        {
                            jSONKonnektors.Add(SetKonnektorStatus(konnektor, null, Empfehlung, "Fehler beim Neustart des Konnektors."));
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The exception is caught per connector, so one failing reboot does not
                        // stop the rest of the group from being processed.
                        jSONKonnektors.Add(SetKonnektorStatus(konnektor, null, e.Message, "Fehler beim Neustart des Konnektors."));
                    }
                }
            }

            //Ereignis hinzufügen
            JSONEventResult jSONEvent = SetEventResult(ereignisaktion, null, null, jSONKonnektors, null);
            return (jSONEvent, exists);
        }
    }
}
