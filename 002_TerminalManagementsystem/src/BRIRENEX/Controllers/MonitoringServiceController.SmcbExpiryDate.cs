/*
 * Checks the certificate expiry of SMC-B cards for the connectors in an event action's group and
 * builds the monitoring result for them. A day threshold comes from the action's own parameter
 * value or, failing that, a stored setting. The method then loads the group's connectors and its
 * SMC-B cards, deduplicated by ICCSN, and joins each card to its card terminal by CtId. Each card
 * becomes a JSONCard carrying either an expiry error or a hint. hasEvent is raised when a card is
 * expired or within the threshold, or when the group has no connectors or no SMC-Bs. The collected
 * lists go to SetEventResult.
 */
#nullable disable
#pragma warning disable CA1418, CA2255

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : Microsoft.Extensions.Hosting.BackgroundService
    {
        private async Task<(JSONEventResult eventResult, bool hasEvent)> CheckSmcbExpiryDate(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            List<int> submandanten = new List<int> { ereignisaktion.Mandant.MandantId };
            submandanten = await ErhalteSubMandantenListe(_dbcontext, submandanten, ereignisaktion.Mandant.MandantId);
            // The default threshold of 180 days stays in place when neither source yields a
            // parseable integer.
            int selectedDays = 180;
            Ereignisparameter eventParameter = await _dbcontext.Ereignisparameter.FirstOrDefaultAsync((Ereignisparameter e) => e.EreignisId == ereignisaktion.EreignisId);
            // A non-null Parameterwert takes precedence even when it is not a number: "abc" leaves
            // 180, and the stored setting is then not consulted at all.
            if (ereignisaktion.Parameterwert != null)
            {
                if (int.TryParse(ereignisaktion.Parameterwert, out int result2))
                {
                    selectedDays = result2;
                }
            }
            else
            {
                // Falls back to the SMCBSpanTimeTillExpiredInDays setting, with "180" given for
                // both default arguments.
                string param = await Parameters.GetParameter(_dbcontext, "SMCBSpanTimeTillExpiredInDays", "180", "180");
                if (param != null && int.TryParse(param, out int result3))
                {
                    selectedDays = result3;
                }
            }

            // Selects connectors linked through KonnektorGruppe to this action's group, counting
            // only groups whose Gruppentyp is "Konnektor". Here the list only decides whether the
            // group is empty.
            List<Konnektor.Models.Konnektor> konnektoren = await _dbcontext.Konnektor.Where((Konnektor.Models.Konnektor k) => _dbcontext.KonnektorGruppe.Where((KonnektorGruppe g) => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select((KonnektorGruppe g) => g.KonnektorId)
                .Contains(k.KonnektorId)).OrderBy((Konnektor.Models.Konnektor k) => k.Bezeichnung)
                .ToListAsync();
            string eventResultDescription = null;
            bool hasEvent = false;
            List<JSONKonnektor> komponenten = new List<JSONKonnektor>();
            List<JSONCard> smcbs = new List<JSONCard>();
            if (konnektoren.Count == 0)
            {
                // Takes the group name from the loaded navigation property, then from a database
                // lookup, and finally from an empty string, so the messages can still be built.
                string gruppenName = ereignisaktion.Gruppe?.Gruppenname ?? (await _dbcontext.Gruppe.Where((Gruppe g) => g.GruppeId == ereignisaktion.GruppeId).Select((Gruppe g) => g.Gruppenname).FirstOrDefaultAsync()) ?? string.Empty;
                string error = "Derzeit sind keine Konnektoren in dieser Gruppe " + gruppenName + " enthalten.";
                eventResultDescription = "Bitte f\u00fcgen Sie mindestens einen Konnektor zu dieser Gruppe " + gruppenName + " hinzu, damit die Ereignisaktion ordnungsgem\u00e4\u00df funktioniert.";
                // An empty group is reported through komponenten instead of smcbs, so smcbs stays
                // empty in this case.
                komponenten.Add(SetKonnektorStatus(null, null, eventResultDescription, error));
                hasEvent = true;
            }
            else
            {
                // Loads every card terminal without a filter, so the in-memory lookup by CtId
                // below can find each card's terminal name.
                List<KonnektorKartenterminal> cardReaders = await _dbcontext.KonnektorKartenterminal.Include((KonnektorKartenterminal k) => k.KonnektorKontext).Include((KonnektorKartenterminal k) => k.KonnektorKontext.Konnektor)
                    .ToListAsync();
                // Uses the same group filter as the connector query, keeps only SMCB cards and
                // keeps one row per ICCSN. A card seen through several connector contexts
                // therefore appears once, but the query sets no order that decides which row is
                // kept.
                List<KonnektorKarte> list = await _dbcontext.KonnektorKarte.Include((KonnektorKarte k) => k.KonnektorKontext).Include((KonnektorKarte k) => k.KonnektorKontext.Konnektor)
                    .Where((KonnektorKarte k) => _dbcontext.KonnektorGruppe.Where((KonnektorGruppe g) => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select((KonnektorGruppe g) => g.KonnektorId)
                        .Contains(k.KonnektorKontext.Konnektor.KonnektorId))
                    .Where((KonnektorKarte k) => k.CardType == "SMCB")
                    .GroupBy((KonnektorKarte k) => k.ICCSN)
                    .Select((IGrouping<string, KonnektorKarte> k) => k.First())
                    .ToListAsync();
                string hasError = null;
                if (list.Any())
                {
                    foreach (KonnektorKarte kkarten in list)
                    {
                        // If no terminal has a matching CtId, CardTerminal is left null.
                        KonnektorKartenterminal dt = cardReaders.FirstOrDefault((KonnektorKartenterminal k) => k.CtId == kkarten.CtId);
                        string konnektor = kkarten.KonnektorKontext.Konnektor.Bezeichnung;
                        hasError = null;
                        eventResultDescription = null;
                        string cardReader = null;
                        if (dt != null)
                        {
                            cardReader = dt.CardTerminalName;
                        }

                        smcbs.Add(new JSONCard
                        {
                            CardType = "SMCB",
                            ICCSN = kkarten.ICCSN,
                            CardHolderName = kkarten.CardHolderName,
                            Ablaufdatum = kkarten.CertificateExpirationDate,
                            InsertTime = kkarten.InsertTime,
                            Konnektorbezeichnung = konnektor,
                            CardTerminal = cardReader
                        });
                        // Example with selectedDays = 180: a certificate expiring in 100 days gets
                        // a warning hint and raises the event. One that expired 5 days ago gets an
                        // error. One expiring in 200 days gets only a validity hint.
                        if (DateTime.Compare(kkarten.CertificateExpirationDate, DateTime.Now.AddDays(selectedDays)) <= 0)
                        {
                            if (DateTime.Compare(kkarten.CertificateExpirationDate, DateTime.Now) <= 0)
                            {
                                hasError = $"SMC-B (ICCSN={kkarten.ICCSN}) ist am {kkarten.CertificateExpirationDate.ToString("dd.MM.yyyy")} abgelaufen.";
                                // Annotates the entry added just above, which is always the last
                                // one in smcbs.
                                smcbs[smcbs.Count - 1].Exception = hasError;
                                Log.Information("MonitoringServiceController => " + konnektor + " ExpiryDateSMCB => " + hasError);
                            }
                            else
                            {
                                // Subtracting the current time from the expiry date at midnight
                                // drops a partial day. For example, at 14:00 ten calendar days
                                // before expiry, the difference is 9 days 10 hours, so 9 days are
                                // shown.
                                TimeSpan timeSpan = kkarten.CertificateExpirationDate.Date - DateTime.Now;
                                eventResultDescription = $"SMC-B (ICCSN={kkarten.ICCSN}) l\u00e4uft am {kkarten.CertificateExpirationDate.ToString("dd.MM.yyyy")} ab - noch {timeSpan.Days} Tage verbleibend.";
                                smcbs[smcbs.Count - 1].Hint = eventResultDescription;
                                Log.Information("MonitoringServiceController => " + konnektor + " ExpiryDateSMCB => " + eventResultDescription);
                            }

                            // Once any card falls within the threshold, hasEvent stays true,
                            // because later valid cards never reset it.
                            hasEvent = true;
                        }
                        else
                        {
                            TimeSpan timeSpan2 = kkarten.CertificateExpirationDate.Date - DateTime.Now;
                            eventResultDescription = $"SMC-B ist g\u00fcltig - noch {timeSpan2.Days} Tage verbleibend";
                            smcbs[smcbs.Count - 1].Hint = eventResultDescription;
                            Log.Information("MonitoringServiceController => " + konnektor + " ExpiryDateSMCB => " + eventResultDescription);
                        }
                    }
                }
                else
                {
                    // When no cards are found, a single placeholder SMCB entry carrying only this
                    // hint is added, and the event is raised.
                    eventResultDescription = "Es wurden keine SCM-Bs in den jeweiligen Konnektoren gefunden.";
                    smcbs.Add(new JSONCard { CardType = "SMCB", Hint = eventResultDescription });
                    Log.Information("MonitoringServiceController => ExpiryDateSMCB => " + eventResultDescription);
                    hasEvent = true;
                }
            }

            // komponenten holds an entry only in the empty-group case; otherwise it is passed as
            // an empty list next to the card list.
            JSONEventResult eventResult = SetEventResult(ereignisaktion, eventParameter, null, komponenten, smcbs);
            return (eventResult, hasEvent);
        }
    }
}
#pragma warning restore CA1418, CA2255
