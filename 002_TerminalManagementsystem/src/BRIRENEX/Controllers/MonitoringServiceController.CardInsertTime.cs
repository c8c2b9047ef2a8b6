/*
 * Builds the result of a card-insert-time event action by reporting, for every konnektor in the
 * action's group, the cards in each of its card terminals. It loads the group's konnektors, then
 * their card terminals and HBA, EGK and SMCB cards. It keeps only the newest record per ICCSN and
 * adds one JSONCard per card, with a hint carrying the insert time or an exception when none is
 * known. An empty group instead yields a single konnektor status with an error and sets retry, and
 * a group without cards yields a single status hint. Both lists are then merged with the event's
 * parameter by SetEventResult.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Controllers
{
    /// <summary>
    /// Implementing the IHostedService interface allows this service to hook into the standard application host startup and shutdown patterns.
    /// Regardless of whether your application uses the Web SDK or Generic Host, 
    /// implementing IHostedService or deriving from BackgroundService as shown here is the most appropriate pattern 
    /// for implementing background tasks. This approach is much more likely to play well with other systems 
    /// compared to more manual thread management alternatives.
    /// </summary>
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Returns the built result together with a retry flag. The flag is set only when the group
        /// has no konnektors.
        /// </summary>
        private async Task<(JSONEventResult eventResult, bool retry)> GetCardInsertTime(Ereignisaktion ereignisaktion, TMSContext _dbcontext)
        {
            // Get event parameters
            Ereignisparameter ereignisparameter = await _dbcontext.Ereignisparameter
                .Where(e => e.EreignisId == ereignisaktion.EreignisId)
                .FirstOrDefaultAsync();

            // jsonKon receives a status only in the two empty cases below; when cards exist it
            // stays empty and all output goes into jsonCard.
            List<JSONKonnektor> jsonKon = new List<JSONKonnektor>();
            List<JSONCard> jsonCard = new List<JSONCard>();
            bool retry = false;

            // Get konnektoren data
            List<BRIRENEX.Konnektor.Models.Konnektor> konnektoren = await _dbcontext.Konnektor
                .Where(k => _dbcontext.KonnektorGruppe
                    .Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.KonnektorId)
                    .Contains(k.KonnektorId))
                .OrderBy(k => k.Bezeichnung)
                .ToListAsync();

            // hint is overwritten for each card with a known insert time. Only the copies stored
            // on each JSONCard or status are passed on.
            string? hint = null;

            if (konnektoren.Count == 0)
            {
                // Handle case where no konnektoren are found
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ??
                    await _dbcontext.Gruppe
                        .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                        .Select(g => g.Gruppenname)
                        .FirstOrDefaultAsync() ?? string.Empty;

                string err = $"Derzeit sind keine Konnektoren in dieser Gruppe {gruppenname} enthalten.";
                hint = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";

                // The status is built without a konnektor, since the group holds none.
                jsonKon.Add(SetKonnektorStatus(null, null, hint, err));

                retry = true;
            }
            else
            {
                // Konnektor IDs are collected once so the two queries below can filter with
                // Contains, which EF Core turns into an IN condition.
                List<int> konnektorIds = konnektoren.Select(k => k.KonnektorId).ToList();

                List<KonnektorKartenterminal> kartenterminals = await _dbcontext.KonnektorKartenterminal
                    .Include(k => k.KonnektorKontext)
                    .Where(k => konnektorIds.Contains(k.KonnektorKontext.KonnektorId))
                    .ToListAsync();

                // Terminals and cards for all konnektors are loaded in one query each and split
                // per konnektor in memory below. Card types other than HBA, EGK and SMCB are
                // dropped here.
                List<KonnektorKarte> karten = await _dbcontext.KonnektorKarte
                    .Include(k => k.KonnektorKontext)
                    .Where(k => konnektorIds.Contains(k.KonnektorKontext.KonnektorId))
                    .Where(k => k.CardType == "HBA" || k.CardType == "EGK" || k.CardType == "SMCB")
                    .ToListAsync();

                // Get only the latest card for each ICCSN
                List<KonnektorKarte> karteneinsteckDaten = karten
                    .GroupBy(k => k.ICCSN)
                    .Select(g => g.OrderByDescending(k => k.KonnektorKarteId).First())
                    .ToList();

                // The grouping above keeps, per ICCSN, the record with the highest
                // KonnektorKarteId: records 5 and 9 for one ICCSN leave only 9. It runs across all
                // konnektors, so a card recorded at two konnektors is listed only under the one
                // holding the newer record.
                if (karteneinsteckDaten.Any())
                {
                    foreach (BRIRENEX.Konnektor.Models.Konnektor konnektor in konnektoren)
                    {
                        // A konnektor without terminals adds no cards. Terminals are visited in
                        // name order.
                        List<KonnektorKartenterminal> ct = kartenterminals
                            .Where(t => t.KonnektorKontext.KonnektorId == konnektor.KonnektorId)
                            .OrderBy(t => t.CardTerminalName)
                            .ToList();

                        foreach (KonnektorKartenterminal kartenterminal in ct)
                        {
                            // Cards must match both the konnektor and the terminal's CtId. They
                            // are sorted oldest insert time first, with card type breaking ties.
                            List<KonnektorKarte> cards = karteneinsteckDaten
                                .Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId && k.CtId == kartenterminal.CtId)
                                .OrderBy(k => k.InsertTime)
                                .ThenBy(k => k.CardType)
                                .ToList();

                            foreach (var card in cards)
                            {
                                // An InsertTime equal to its type's default counts as no recorded
                                // insert time, and null is reported instead.
                                bool unknown = card.InsertTime == default;
                                jsonCard.Add(new JSONCard
                                {
                                    CardType = card.CardType,
                                    ICCSN = card.ICCSN,
                                    Ablaufdatum = card.CertificateExpirationDate,
                                    CardHolderName = card.CardHolderName,
                                    InsertTime = unknown ? null : card.InsertTime,
                                    Konnektorbezeichnung = konnektor.Bezeichnung,
                                    CardTerminal = kartenterminal.CardTerminalName
                                });

                                if (unknown)
                                {
                                    string msg = $"Karte (ICCSN={card.ICCSN}, Typ={card.CardType}) hat keine bekannte Einsteckzeit.";
                                    // Writes to the entry just added, which is always the last in
                                    // jsonCard.
                                    jsonCard[jsonCard.Count - 1].Exception = msg;
                                    Log.Information($"MonitoringServiceController => {konnektor.Bezeichnung} GetCardInsertTime => {msg}");
                                }
                                else
                                {
                                    // The time is formatted day first with a 24-hour clock, as
                                    // dd.MM.yyyy HH:mm:ss.
                                    hint = $"Karte (ICCSN={card.ICCSN}, Typ={card.CardType}) eingesteckt seit {card.InsertTime:dd.MM.yyyy HH:mm:ss}.";
                                    jsonCard[jsonCard.Count - 1].Hint = hint;
                                    Log.Information($"MonitoringServiceController => {konnektor.Bezeichnung} GetCardInsertTime => {hint}");
                                }
                            }
                        }
                    }
                }
                else
                {
                    hint = "Es wurden keine Karten in den jeweiligen Konnektoren gefunden.";

                    // One status is reported for the whole group, attached to the first konnektor
                    // in name order. Retry stays false here.
                    jsonKon.Add(SetKonnektorStatus(konnektoren.FirstOrDefault(), null, hint, null));
                    Log.Information($"MonitoringServiceController => GetCardInsertTime => {hint}");
                }
            }

            // ereignisparameter may be null if the event has no parameter row; it is passed on
            // unchanged.
            JSONEventResult eventResult = SetEventResult(ereignisaktion, ereignisparameter, null, jsonKon, jsonCard);

            return (eventResult, retry);
        }
    }
}
