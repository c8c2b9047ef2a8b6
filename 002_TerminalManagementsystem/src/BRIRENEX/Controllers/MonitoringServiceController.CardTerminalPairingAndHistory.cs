/*
 * Two event-action handlers of the monitoring background service. Each gathers the card terminals
 * of one group that belong to the event action's mandant or its sub-mandants, and returns a JSON
 * event result plus a flag saying whether an e-mail should be sent. The pairing handler queries
 * each terminal live, by manufacturer, for its pairing blocks. It writes a protocol entry per
 * terminal and raises the flag when a terminal answers with an error or shows no public key. The
 * history handler loads stored history rows for the group's terminals over a period taken from the
 * action's parameter value and attaches them per terminal. Both handlers report an empty group as
 * a single placeholder entry carrying hint and exception texts.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        #region CardterminalIsNotPaired    

        /// <summary>
        /// fragt die Pairing-Informationen der Kartenterminals der Gruppe ab und meldet fehlende Pairings
        /// </summary>
        private async Task<(JSONEventResult JsonEventResult, bool SendEMail)> CardterminalIsNotPaired(TMSContext _dbcontext, Ereignisaktion ereignisaktion) {
            // Starts false and is raised by an empty group, by a device error, or by a terminal
            // reporting no public key; nothing sets it back, so one failing terminal flags the
            // whole result.
            bool sendEMail = false;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            // The list handed to ErhalteSubMandantenListe starts with the action's own mandant id.
            // Its result replaces the list and is then used as the set of allowed terminal
            // MandantId values.
            List<int> mids = new List<int>() { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

            // Reads group assignments, keeps those whose terminal belongs to one of the collected
            // mandants and whose group is the action's group, and projects each to its terminal.
            var kartenterminals = await _dbcontext.KartenterminalGruppe
                .Include(g => g.Kartenterminal)
                .Include(g => g.Gruppe)
                .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Kartenterminal)
                .ToListAsync();
            // An empty group yields no device queries at all, only the placeholder entry built
            // below.
            if (kartenterminals.Count() == 0)
            {
                // The group name comes from the loaded navigation property, then from a database
                // lookup by GruppeId, then falls back to an empty string so the message
                // concatenation never sees null.
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string clienthint = "Derzeit sind keine Kartenterminals in dieser Gruppe " + gruppenname + " enthalten.";
                string clientexception = "Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe " + gruppenname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // Every terminal field is passed as null, so the entry carries only the exception
                // and hint texts.
                JsonCardTerminals.Add(this.SetCardTerminalStatus(null, null,null,null,null,null,null, null, null, null, null, null, null, clientexception, clienthint));
                sendEMail = true;
            } else {
                // Terminals are processed one at a time; an exception for any of them ends the
                // whole method through the catch below.
                foreach (Kartenterminal kt in kartenterminals) {
                    try
            {
                        // A new protocol writer on the shared context is created for each
                        // terminal; the SaveChangesAsync call at the end of each iteration
                        // persists whatever the context holds as pending.
                        var protokoll = new KartenterminalProtokoll(_dbcontext);
                        // Only two manufacturers are handled. A terminal matching neither branch
                        // gets no JSON entry and no protocol line, though SaveChangesAsync still
                        // runs for it.
                        if (kt.Hersteller == MACAddress.getProviderCherry())
                        {
                            JSONCardTerminalPairingInfo? pairingInfo = null;
                            KartenterminalAttributes pairing_attributes =
                                await CherryKTAttributes.getDeviceInfo(kt, 5000);
                            // A null errormessage marks a successful device query; any other value
                            // takes the else branch, which reports that text as the terminal's
                            // exception.
                            if (pairing_attributes.errormessage == null)
                            {
                                pairingInfo = new JSONCardTerminalPairingInfo();
                                // Becomes true only if at least one used block holds at least one
                                // key. Used blocks without keys are still listed but do not count.
                                bool inhaltPresent = false;
                                if (pairing_attributes != null && pairing_attributes.pairinginfos != null)
                                {
                                    // block 1
                                    if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.isUsed)
                                    {
                                        // The block is appended before its keys, so the key
                                        // additions below always address the last list element.
                                        // Example: block 1 used with only key2 set, block 2
                                        // unused, block 3 used with no keys gives blocks [1 with
                                        // key id 2, 3 empty] and inhaltPresent true.
                                        pairingInfo.PairingBlocks.Add(new JSONCardTerminalPairingBlock()
                                        {
                                            id = 1
                                        });
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key1 != null)
                                        {
                                            // Key ids are the fixed slot numbers 1 to 3, not
                                            // positions, so a block holding only key3 reports a
                                            // single key with id 3.
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 1,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key1.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key2 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 2,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key2.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key3 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 3,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock1.key3.key
                                            });
                                        }
                                        // OR-accumulation keeps a true result from an earlier
                                        // block when a later block has no keys.
                                        inhaltPresent = inhaltPresent || pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Any();
                                    }
                                    // block 2
                                    if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.isUsed)
                                    {
                                        // Same scheme as block 1, with block id 2 and
                                        // slot-numbered key ids.
                                        pairingInfo.PairingBlocks.Add(new JSONCardTerminalPairingBlock()
                                        {
                                            id = 2
                                        });
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key1 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 1,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key1.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key2 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 2,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key2.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key3 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 3,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock2.key3.key
                                            });
                                        }
                                        inhaltPresent = inhaltPresent || pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Any();
                                    }
                                    // block 3
                                    if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.isUsed)
                                    {
                                        // Same scheme as block 1, with block id 3 and
                                        // slot-numbered key ids.
                                        pairingInfo.PairingBlocks.Add(new JSONCardTerminalPairingBlock()
                                        {
                                            id = 3
                                        });
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key1 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 1,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key1.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key2 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 2,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key2.key
                                            });
                                        }
                                        if (pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key3 != null)
                                        {
                                            pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                            {
                                                id = 3,
                                                key = pairing_attributes.pairinginfos.pairingBlocks.pairingBlock3.key3.key
                                            });
                                        }
                                        inhaltPresent = inhaltPresent || pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Any();
                                    }
                                }
                                // The two following conditions are complementary, so exactly one
                                // of hint and exception is set and the log message is never null
                                // on this path.
                                string? clientexception = null;
                                string? clienthint = null;
                                string? logmessage = null;
                                if (inhaltPresent)
                                {
                                    clienthint = "Pairing-Informationen wurden abgefragt und liegen vor.";
                                    logmessage = "CardterminalIsNotPaired => " + clienthint;
                                }
                                if (!inhaltPresent)
                                {
                                    clientexception = "Pairing-Informationen wurden abgefragt und liegen nicht vor.";
                                    logmessage = "CardterminalIsNotPaired => " + clientexception;
                                    // A reachable terminal with no public key counts as unpaired
                                    // and requests the e-mail.
                                    sendEMail = true;
                                }
                                // PairingInfo is attached even when it holds no keys, so the
                                // caller can see which blocks were marked used.
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kt.SICCTName,
                                    IPAddress = kt.IpAdresse,
                                    MACAddress = kt.MacAdresse,
                                    PairingInfo = pairingInfo,
                                    Hint = clienthint,
                                    Exception = clientexception
                                });
                                await protokoll.Schreibe(kt.KartenterminalId, nameof(MonitoringServiceController), logmessage);
                            }
                            else
                            {
                                // On a device error only identity fields and the error text are
                                // sent; PairingInfo and Hint stay null.
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kt.SICCTName,
                                    IPAddress = kt.IpAdresse,
                                    MACAddress = kt.MacAdresse,
                                    Exception = pairing_attributes.errormessage
                                });
                                // The protocol gets a fixed unavailability text rather than the
                                // device's error message.
                                await protokoll.Schreibe(kt.KartenterminalId, nameof(MonitoringServiceController), "Kartenterminal für die Abfrage der Pairing-Informationen nicht verfügbar");
                                sendEMail = true;
                            }
                        }
                        else if (kt.Hersteller == MACAddress.getProviderWorldline())
                        {
                            // This device query is called without the extra numeric argument used
                            // in the other branch.
                            OrgaCTAPIDevicePropertyList StatusList = await OrgaKTAttributes.getDeviceInfo(kt);
                            // As in the other branch, a null errormessage marks success.
                            if (StatusList.errormessage == null)
                            {
                                bool inhaltPresent = false;
                                JSONCardTerminalPairingInfo? pairingInfo = null;
                                // Unlike the other branch, pairingInfo is created only when the
                                // device returned a pairing-block list, so it can stay null on a
                                // successful query.
                                if (StatusList != null && StatusList.pairingblocks != null)
                                {
                                    pairingInfo = new JSONCardTerminalPairingInfo();
                                    if (StatusList.pairingblocks.blocks.Count > 0)
                                    {
                                        foreach (var block in StatusList.pairingblocks.blocks)
                                        {
                                            // Block ids and key ids are copied from the device
                                            // response as they come, with no fixed 1-to-3
                                            // numbering, and every listed block is reported.
                                            pairingInfo.PairingBlocks.Add(new JSONCardTerminalPairingBlock()
            {
                                                id = block.id
                                            });
                                            foreach (var key in block.publicKeys) {
                                                pairingInfo.PairingBlocks[pairingInfo.PairingBlocks.Count - 1].publicKeys.Add(new JSONCardTerminalPairingPublicKey()
                                                {
                                                    id = key.id,
                                                    key = key.key
                                                });
                                            }
                                            // A block counts toward inhaltPresent only if it lists
                                            // at least one key.
                                            inhaltPresent= inhaltPresent || block.publicKeys.Any();
                                        }
                                    }
                                }
                                // Same complementary hint/exception selection as in the other
                                // branch.
                                string? clientexception = null;
                                string? clienthint = null;
                                string? logmessage = null;
                                if (inhaltPresent)
                                {
                                    clienthint = "Pairing-Informationen wurden abgefragt und liegen vor.";
                                    logmessage = "CardterminalIsNotPaired => " + clienthint;
                                }
                                if (!inhaltPresent)
                                {
                                    clientexception = "Pairing-Informationen wurden abgefragt und liegen nicht vor.";
                                    logmessage = "CardterminalIsNotPaired => " + clientexception;
                                    sendEMail = true;
                                }
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kt.SICCTName,
                                    IPAddress = kt.IpAdresse,
                                    MACAddress = kt.MacAdresse,
                                    PairingInfo = pairingInfo,
                                    Hint = clienthint,
                                    Exception = clientexception
                                });
                                await protokoll.Schreibe(kt.KartenterminalId, nameof(MonitoringServiceController), logmessage);
                            } else
                            {
                                // The device error text becomes the entry's exception; no pairing
                                // data or hint is attached.
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kt.SICCTName,
                                    IPAddress = kt.IpAdresse,
                                    MACAddress = kt.MacAdresse,
                                    Exception = StatusList.errormessage
                                });
                                await protokoll.Schreibe(kt.KartenterminalId, nameof(MonitoringServiceController), "Kartenterminal für die Abfrage der Pairing-Informationen nicht verfügbar");
                                sendEMail = true;
                            }
                        }
            }
            catch (Exception ex)
            {
                        // Any exception for a terminal discards all entries collected so far,
                        // skips that iteration's save, and returns GetErrorMessage's result with
                        // the e-mail flag set.
                        return (GetErrorMessage(ereignisaktion, ex.Message), true);
                    }
                    // Sits inside the loop, so pending changes are saved once per terminal rather
                    // than once at the end.
                    await _dbcontext.SaveChangesAsync();
                }
            }
            // No event parameter is passed here, unlike the history handler.
            var result = this.SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (result, sendEMail);
        }
        #endregion

        #region GetCardTerminalHistory    

        /// <summary>
        /// ermittelt die Kartenterminal-Historie der Gruppe für den eingestellten Zeitraum
        /// </summary>
        private async Task<(JSONEventResult JsonEventResult, bool SendEMail)> GetCardTerminalHistory(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // No path in this method sets the flag to false, so this handler requests an e-mail on
            // every return.
            bool sendEMail = true;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            List<int> mids = new List<int>() { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);
            // Takes the first parameter row of the action's event, or null if none exists. It is
            // only forwarded to SetEventResult.
            var parameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId)
                .FirstOrDefaultAsync();

            // Same group and mandant filter as the pairing handler, with Distinct added so a
            // terminal is listed only once.
            var kartenterminals = await _dbcontext.KartenterminalGruppe
                .Include(g => g.Kartenterminal)
                .Include(g => g.Gruppe)
                .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Kartenterminal)
                .Distinct()
                .ToListAsync();
            if (kartenterminals.Count() == 0)
            {
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string clienthint = "Derzeit sind keine Kartenterminals in dieser Gruppe " + gruppenname + " enthalten.";
                string clientexception = "Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe " + gruppenname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                JsonCardTerminals.Add(this.SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, clientexception, clienthint));
                sendEMail = true;
            }
            else
            {
                // Terminal ids are ordered by IP address through IPComparer before the history
                // query. The JSON entries below still follow the order of the kartenterminals
                // list.
                var identifizierte_kts_id = kartenterminals.OrderBy(k => k.IpAdresse, new IPComparer()).Select(k => k.KartenterminalId).ToList();
                // The period stays text: the action's parameter value when present, otherwise "1".
                // It is passed on unparsed.
                var periode = "1";
                if (ereignisaktion.Parameterwert != null)
                {
                    periode = ereignisaktion.Parameterwert;
                }
                // All history rows for the group come from one call and are then split per
                // terminal in memory.
                var historie = await GetHistoryItemsWithinLastPeriod(_dbcontext, identifizierte_kts_id, periode);
                foreach (Kartenterminal kt in kartenterminals)
                {
                    // This projection is used only for the count below; the entry rebuilds the
                    // same list from the history rows.
                    var kth = historie.Where(k => k.KartenterminalId == kt.KartenterminalId).Select(h => new JSONCardTerminalHistory()
                    {
                        DatumZeit = h.DatumZeit,
                        Benutzer = h.Benutzer,
                        Aktion = h.Aktion,
                    }).ToList();
                    string? hint = null;
                    // A terminal with no rows in the period still gets an entry, with an empty
                    // history list, this hint, and no exception.
                    if (kth.Count == 0)
                    {
                        hint = "Keine Kartenterminal-History Datensätze gefunden.";
                    }
                    JsonCardTerminals.Add(new JSONCardTerminal()
                    {
                        CardTerminalName = kt.SICCTName,
                        IPAddress = kt.IpAdresse,
                        MACAddress = kt.MacAdresse,
                        Kartenterminalhistorie = historie.Where(k => k.KartenterminalId == kt.KartenterminalId).Select(h => new JSONCardTerminalHistory()
                        {
                            DatumZeit = h.DatumZeit,
                            Benutzer = h.Benutzer,
                            Aktion = h.Aktion,
                        }).ToList(),
                        Hint = hint,
                        Exception = null
                    });
                }
            }
            // Unlike the pairing handler, the loaded event parameter, possibly null, is passed
            // into the result.
            var result = this.SetEventResult(ereignisaktion, parameter, JsonCardTerminals, null, null);
            return (result, sendEMail);
        }
        #endregion
    }
}
