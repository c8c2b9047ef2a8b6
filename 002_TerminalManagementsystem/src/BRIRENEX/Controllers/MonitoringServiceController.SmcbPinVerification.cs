/*
 * Walks every connector in an event action's connector group and collects its SMC-B cards whose
 * PIN status does not contain "VERIFIED". For each such card it builds a JSON entry, then resolves
 * the workplace context, the managed card PIN and the card terminal. Only when the action
 * parameter is "true" does it check the terminal's boarding entry and licence. It then tries a
 * remote PIN entry and, if that yields no answer, a VerifyPin call against the connector's
 * CardService. Outcomes land on the most recently added JSONCard, and successful calls are saved
 * back to KonnektorKarte through the shared TMSContext before SetEventResult assembles everything.
 */
using KMMS.Connected_Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Components.RenderTree;
using CardService;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Data;
using System.Text.Json.Nodes;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Data;
using Microsoft.AspNetCore.SignalR;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Hosting;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Returns the assembled event result plus a flag. The flag is true when a connector-level
        /// hint or exception was recorded or at least one card was processed, and stays false when
        /// every connector in the group had no unverified SMC-B. All reads and writes go through
        /// the passed-in context, and cards are handled one after another.
        /// </summary>
        private async Task<(JSONEventResult eventresult, bool isHintOrException)> ProveAndVerifyPinSMCB(Ereignisaktion ereignisaktion, TMSContext _dbcontext)
        {
            // Only the first parameter row of the event is used; it may be null and is passed
            // unchanged to SetEventResult.
            var ereignisparameter = await (from e in _dbcontext.Ereignisparameter
                                           where e.EreignisId == ereignisaktion.EreignisId
                                           select e).FirstOrDefaultAsync();

            // Set to true on every connector or card path except the "no unverified SMC-B" case,
            // telling the caller that the result carries hints or exceptions.
            bool isHintOrException = false;
            string errmsg = null;
            // Each card iteration adds its entry before the try block, so jsonCards.Last() inside
            // the loop refers to the current card.
            var jsonCards = new List<JSONCard>();
            var jsonKonnektoren = new List<JSONKonnektor>();
            // Terminal-level hints, kept unique by CardTerminalName so several cards in one
            // terminal produce a single entry.
            var jsonCardTerminals = new List<JSONCardTerminal>();

            bool onlynotverified = false;
            if (ereignisaktion.Parameterwert != null)
            {
                var lowerParam = ereignisaktion.Parameterwert?.ToLower();
                // The comparison is case-insensitive, so "True" or "TRUE" also enable
                // verification; any other value, or null, leaves it false and cards are then only
                // reported, not verified.
                onlynotverified = lowerParam == "true";
            }

            // Loads the SMC-B cards of connectors belonging to the action's group, and the group
            // must be of type "Konnektor". Context and connector are included because later
            // filters and the JSON read KonnektorKontext.Konnektor.
            var models = await _dbcontext.KonnektorKarte
            .Include(k => k.KonnektorKontext)
            .Include(k => k.KonnektorKontext.Konnektor)
            .Where(k => _dbcontext.KonnektorGruppe.Where(g => (g.Gruppe.Gruppentyp == "Konnektor") && (g.GruppeId == ereignisaktion.GruppeId)).Select(g => g.KonnektorId).Contains(k.KonnektorKontext.Konnektor.KonnektorId))
            .Where(k => k.CardType == "SMCB").ToListAsync();
            // Same group filter as above, ordered by Bezeichnung so connector entries appear in
            // name order.
            var konnektoren = await (from k in _dbcontext.Konnektor
                                     where _dbcontext.KonnektorGruppe.Where(g => (g.Gruppe.Gruppentyp == "Konnektor") && (g.GruppeId == ereignisaktion.GruppeId)).Select(g => g.KonnektorId).Contains(k.KonnektorId)
                                     orderby k.Bezeichnung
                                     select k).ToListAsync();
            // An empty group yields a single connector entry without connector data, carrying only
            // the hint and the request to add a connector.
            if (konnektoren.Count == 0)
            {
                // The group name comes from the navigation property if it is loaded, else from
                // Gruppe; an unknown group id gives an empty name in both messages.
                var grname = ereignisaktion.Gruppe?.Gruppenname;
                if (grname == null)
                {
                    grname = await (from g in _dbcontext.Gruppe
                                    where g.GruppeId == ereignisaktion.GruppeId
                                    select g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                }
                var jsonHint = $"Derzeit sind keine Konnektoren in dieser Gruppe {grname} enthalten.";
                var jsonException = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {grname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // SetKonnektorStatus receives null for both leading arguments, as there is no
                // connector to describe.
                jsonKonnektoren.Add(SetKonnektorStatus(null, null, jsonException, jsonHint));
                isHintOrException = true;
            }
            else
            {
                foreach (var konnektor in konnektoren)
                {
                    // Keeps this connector's cards whose status lacks the substring "VERIFIED",
                    // then one row per (MandantId, ClientSystemId, ICCSN). For example, a card
                    // listed under two workplaces of the same mandant and client system is handled
                    // once.
                    var SMCBs = models.Where(k => !k.PinStatus.Contains("VERIFIED"))
                        .Where(k => k.CardType == "SMCB" && k.KonnektorKontext.Konnektor.KonnektorId.Equals(konnektor.KonnektorId))
                        .GroupBy(k => new { k.KonnektorKontext.MandantId, k.KonnektorKontext.ClientSystemId, k.ICCSN })
                        .Select(k => k.First())
                        .ToList();
                    // CtId of the last card whose iteration ran to the end; it is used to pause
                    // before a following card in the same terminal.
                    string vCtId = null;
                    // A connector without unverified SMC-Bs only gets a hint and does not set
                    // isHintOrException.
                    if (SMCBs.Count == 0)
                    {
                        jsonKonnektoren.Add(
                            new JSONKonnektor()
                            {
                                KonnektorBezeichnung = konnektor.Bezeichnung,
                                KonnektorName = konnektor.Konnektorname,
                                KonnektorBeschreibung = konnektor.Beschreibung,
                                IPAddress = konnektor.IPAddress,
                                Hint = "Keine nicht verifizierte SMCB im Konnektor gefunden"
                            });
                        continue;
                    }
                    // Only a CardService registered with version "8.1.2" for this connector is
                    // accepted; the plain Endpoint wins over EndpointTLS when both are present.
                    var serviceVersion = await _dbcontext.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo)
                        .Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId)
                        .Where(s => s.KonnektorServiceInfo.ServiceName == "CardService")
                        .Where(s => s.Version == "8.1.2").FirstOrDefaultAsync();
                    string serviceEndpoint = null;
                    if (serviceVersion != null)
                    {
                        if (serviceVersion.Endpoint != null)
                        {
                            serviceEndpoint = serviceVersion.Endpoint;
                        }
                        else
                        {
                            serviceEndpoint = serviceVersion.EndpointTLS;
                        }
                    }
                    else
                    {
                        // Without that service entry no card of this connector is examined or
                        // listed; the connector entry carries the exception instead.
                        jsonKonnektoren.Add(
                            new JSONKonnektor()
                            {
                                KonnektorBezeichnung = konnektor.Bezeichnung,
                                KonnektorName = konnektor.Konnektorname,
                                KonnektorBeschreibung = konnektor.Beschreibung,
                                IPAddress = konnektor.IPAddress,
                                Exception = "Service Endpunkt für CardService nicht gefunden!"
                            });
                        isHintOrException = true;
                        continue;
                    }
                    // Sorting by CtId puts cards of the same terminal next to each other, which
                    // the pause below relies on.
                    foreach (var vkarte in SMCBs.OrderBy(k => k.CtId))
                    {
                        isHintOrException = true;
                        // Consecutive cards in the same terminal are separated by a 20-second
                        // wait. Because vCtId is updated only at the end of an iteration, a card
                        // skipped by continue does not cause this wait for its successor.
                        if (vCtId == vkarte.CtId)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(20));
                        }
                        // Collects the workplaces wired to the card's terminal on the same
                        // connector; their distinct ids then select a context with the card's
                        // mandant and client system.
                        List<KonnektorWorkplace> arbeitsplaetze = await _dbcontext.KonnektorWorkplace.Include(w => w.KonnektorKartenterminal).Include(w => w.KonnektorKartenterminal.KonnektorKontext).
                        Where(w => w.KonnektorKartenterminal.KonnektorKontext.KonnektorId == vkarte.KonnektorKontext.KonnektorId)
                        .Where(w => w.KonnektorKartenterminal.CtId == vkarte.CtId).ToListAsync();


                        var workplaces = arbeitsplaetze.Select(a => a.WorkplaceId).Distinct().ToList();
                        var kontext = await (from k in _dbcontext.KonnektorKontext
                                             where k.KonnektorId == vkarte.KonnektorKontext.KonnektorId
                                             where k.MandantId == vkarte.KonnektorKontext.MandantId
                                             where k.ClientSystemId == vkarte.KonnektorKontext.ClientSystemId
                                             where workplaces.Contains(k.WorkplaceId)
                                             select k).FirstOrDefaultAsync();
                        // Without a matching context the card is still listed, using its own
                        // context's workplace and an exception naming the searched workplaces. One
                        // id gives the singular text, while ids 3 and 5 give the plural text with
                        // "3,5". Such a card never reaches verification, because that step
                        // requires kontext.
                        if (kontext == null)
                        {
                            jsonCards.Add(
                                new JSONCard
                                {
                                    CardType = "SMCB",
                                    ICCSN = vkarte.ICCSN,
                                    CardHolderName = vkarte.CardHolderName,
                                    Ablaufdatum = vkarte.CertificateExpirationDate,
                                    InsertTime = vkarte.InsertTime,
                                    PinStatusItem = new JSONPinStatusItem
                                    {
                                        CtId = vkarte.CtId,
                                        CardHandle = vkarte.CardHandle,
                                        Konnektor = vkarte.KonnektorKontext.Konnektor.Bezeichnung,
                                        MandantId = vkarte.KonnektorKontext.MandantId,
                                        WorkPlaceId = vkarte.KonnektorKontext.WorkplaceId,
                                        Slot = vkarte.SlotId,
                                        PinStatus = vkarte.PinStatus,
                                        GetPinStatusTimestamp = vkarte.GetPinStatusTimestamp
                                    },
                                    Exception = (workplaces.Count == 1) ? $"Der Arbeitsplatz {string.Join(",", workplaces)} konnte in den Kontexten zum Mandanten {vkarte.KonnektorKontext.MandantId} nicht gefunden werden." : $"Die Arbeitsplaetze {string.Join(",", workplaces)} konnten in den Kontexten zum Mandanten {vkarte.KonnektorKontext.MandantId} nicht gefunden werden.",
                                });
                        }
                        else
                        {
                            // With a context, mandant and workplace are taken from the found
                            // context rather than from the card's own context.
                            jsonCards.Add(
                            new JSONCard
                            {
                                CardType = "SMCB",
                                ICCSN = vkarte.ICCSN,
                                CardHolderName = vkarte.CardHolderName,
                                Ablaufdatum = vkarte.CertificateExpirationDate,
                                InsertTime = vkarte.InsertTime,
                                PinStatusItem = new JSONPinStatusItem
                                {
                                    CtId = vkarte.CtId,
                                    CardHandle = vkarte.CardHandle,
                                    Konnektor = vkarte.KonnektorKontext.Konnektor.Bezeichnung,
                                    MandantId = kontext.MandantId,
                                    WorkPlaceId = kontext.WorkplaceId,
                                    Slot = vkarte.SlotId,
                                    PinStatus = vkarte.PinStatus,
                                    GetPinStatusTimestamp = vkarte.GetPinStatusTimestamp
                                }
                            });
                        }
                        // Any exception in this block is recorded on the current card, and the
                        // loop moves on to the next card.
                        try
                        {
                            // Nur wenn die Karte im Verwaltungsportal registriert ist, und eine Karten-Pin gesetzt ist, probieren wir auch ein remote-verify
                            string remoteCardPin = null;
                            // The lookup uses ICCSN alone, regardless of connector or mandant.
                            var cardAssigned = await _dbcontext.KarteVerwaltet.Where(k => k.ICCSN == vkarte.ICCSN).FirstOrDefaultAsync();
                            if (cardAssigned == null)
                            {
                                jsonCards.Last().Hint = "SMC-B nicht in Verwaltung";
                                continue;
                            }
                            else if (cardAssigned.KartenPin == null)
                            {
                                jsonCards.Last().Hint = "Keine Karten-PIN gesetzt.";
                                continue;
                            }
                            else
                            {
                                // The card PIN is held first; it is replaced by the boarding
                                // password further down when verification goes ahead.
                                remoteCardPin = cardAssigned.KartenPin;
                                // The terminal is matched by CtId and connector; if several
                                // contexts list the same terminal, the first row wins.
                                var konnektorKartenterminal = await (from kt in _dbcontext.KonnektorKartenterminal.Include(kt => kt.KonnektorKontext)
                                                                     where kt.CtId == vkarte.CtId
                                                                     where kt.KonnektorKontext.KonnektorId == vkarte.KonnektorKontext.KonnektorId
                                                                     select kt).FirstOrDefaultAsync();
                                // A missing terminal row is set both as a hint and as an exception
                                // naming the CtId.
                                if (konnektorKartenterminal == null)
                                {
                                    jsonCards.Last().Hint = "Kein Kartenterminal gefunden";
                                    jsonCards.Last().Exception = $"Zur CtId={vkarte.CtId} wurde kein Kartenterminal in der Konnektor-Kartenterminal-Tabelle gefunden!";
                                    continue;
                                }
                                else
                                {
                                    // The terminal name is reported for every card that gets this
                                    // far, whether or not it is verified afterwards.
                                    jsonCards.Last().PinStatusItem.Kartenterminal = konnektorKartenterminal.CardTerminalName;
                                    // Verification is attempted only when the action parameter is
                                    // "true" and a context was found; otherwise the card just gets
                                    // the "not verified" hint.
                                    if (onlynotverified && (kontext != null))
                                    {
                                        // MAC addresses are compared case-insensitively, and
                                        // boarding rows without a MAC are ignored.
                                        var boarding = await (from b in _dbcontext.Boarding
                                                              where (b.NetworkMacAdresse != null) && ((b.NetworkMacAdresse.ToLower() == konnektorKartenterminal.MACAddress.ToLower()))
                                                              select b).FirstOrDefaultAsync();
                                        // Evaluated once per card, so a terminal already listed by
                                        // an earlier card is not added again by any of the three
                                        // checks below.
                                        bool inJsonCardTerminals = jsonCardTerminals.Any(a => a.CardTerminalName == konnektorKartenterminal.CardTerminalName);
                                        if (boarding == null)
                                        {
                                            if (!inJsonCardTerminals)
                                            {
                                                jsonCardTerminals.Add(
                                                    new JSONCardTerminal()
                                                    {
                                                        CardTerminalName = konnektorKartenterminal.CardTerminalName,
                                                        IPAddress = konnektorKartenterminal.IPAddress,
                                                        MACAddress = konnektorKartenterminal.MACAddress,
                                                        Hint = "Kartenterminal nicht in der Boarding-Liste gefunden."
                                                    });
                                            }
                                            // An unboarded, unlicensed or vendorless terminal
                                            // skips the card and leaves the card's own hint and
                                            // exception untouched.
                                            continue;
                                        }
                                        if (!boarding.licensed)
                                        {
                                            if (!inJsonCardTerminals)
                                            {
                                                jsonCardTerminals.Add(
                                                    new JSONCardTerminal()
                                                    {
                                                        CardTerminalName = konnektorKartenterminal.CardTerminalName,
                                                        IPAddress = konnektorKartenterminal.IPAddress,
                                                        MACAddress = konnektorKartenterminal.MACAddress,
                                                        Hint = "Kartenterminal nicht lizensiert."
                                                    });
                                            }
                                            continue;
                                        }
                                        // The boarding password replaces the card PIN as the first
                                        // credential; the card PIN from KarteVerwaltet is still
                                        // passed as the last constructor argument.
                                        remoteCardPin = boarding.Passwort;
                                        // The vendor id comes from the terminal's product info and
                                        // is required to build the remote request.
                                        var vendorId = await _dbcontext.KonnektorKartenterminalProduktInfo.Include(k => k.KonnektorKartenterminal).
                                        Where(k => k.KonnektorKartenterminalId == konnektorKartenterminal.KonnektorKartenterminalId).Select(k => k.ProductVendorID).FirstOrDefaultAsync();
                                        if (vendorId == null)
                                        {
                                            if (!inJsonCardTerminals)
                                            {
                                                jsonCardTerminals.Add(
                                                    new JSONCardTerminal()
                                                    {
                                                        CardTerminalName = konnektorKartenterminal.CardTerminalName,
                                                        IPAddress = konnektorKartenterminal.IPAddress,
                                                        MACAddress = konnektorKartenterminal.MACAddress,
                                                        Hint = "VendorId für Kartenterminal nicht gefunden."
                                                    });
                                            }
                                            continue;
                                        }
                                        // The wait time is a stored parameter defaulting to "1000"
                                        // and is parsed as an int of milliseconds below. A
                                        // non-numeric value makes int.Parse throw, which the outer
                                        // catch records on the card.
                                        var delay = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "WaitForPinVerifyDelay", "1000", "1000");
                                        var waitms = delay;
                                        // Takes the vendor id, the boarded terminal's IP, the card
                                        // ICCSN, the boarding password and the managed card PIN.
                                        var remotePinVerify = new RemoteVerifyPin(_dbcontext, vendorId, boarding.IpAdresse, vkarte.ICCSN, remoteCardPin, cardAssigned.KartenPin);
                                        // The outbound request runs on the thread pool and is not
                                        // awaited here; WaitForPinVerify is awaited instead for
                                        // the configured time.
                                        var outboundTask = Task.Run(remotePinVerify.SMCBAuthentifizierungRequest);

                                        string? result = null;
                                        result = await remotePinVerify.WaitForPinVerify(int.Parse(waitms));

                                        // A null answer leads to a direct VerifyPin for PIN.SMC
                                        // through the connector's CardService. A non-null string
                                        // becomes the card's exception.
                                        if (result == null)
                                        {
                                            var vverifypin = new VerifyPin
                                            {
                                                CardHandle = vkarte.CardHandle,
                                                PinTyp = "PIN.SMC",
                                            };
                                            // UserId stays null; mandant, client system and
                                            // workplace all come from the matching context, not
                                            // from the card row.
                                            vverifypin.Context = new ContextType()
                                            {
                                                MandantId = kontext.MandantId,
                                                ClientSystemId = kontext.ClientSystemId,
                                                WorkplaceId = kontext.WorkplaceId,
                                                UserId = null
                                            };

                                            // Certificates are stored Base64-encoded; a missing
                                            // connector certificate leaves this null.
                                            X509Certificate2? konnektorCert = null;
                                            if (vkarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                                            {
                                                konnektorCert = new X509Certificate2(Convert.FromBase64String(vkarte.KonnektorKontext.Konnektor.KonnektorCert));
                                            }
                                            // Client credentials come from the connection row for
                                            // this connector and client system; with no row,
                                            // certificate, user and password all stay null.
                                            var clientconn = await _dbcontext.KonnektorClientConnection.Where(k => k.KonnektorId == kontext.KonnektorId).Where(k => k.ClientSystemId == kontext.ClientSystemId).FirstOrDefaultAsync();

                                            X509Certificate2? clientCert = null;
                                            string? clientUser = null;
                                            string? clientPassword = null;
                                            if (clientconn != null)
                                            {
                                                if (clientconn.ClientCert != null)
                                                {
                                                    clientCert = new X509Certificate2(Convert.FromBase64String(clientconn.ClientCert));
                                                }
                                                clientUser = clientconn.ClientUser;
                                                clientPassword = clientconn.ClientPasswort;
                                            }
                                            try
                                            {
                                                var op = new OperatePIN(_dbcontext);
                                                var response = await op.VerifyPin(serviceEndpoint, vverifypin, konnektorCert, clientCert, clientUser, clientPassword, 100000);
                                                var err = response.Status.Error;
                                                // A status error joins every trace's ErrorText into
                                                // one message; for example, traces "A" and "B" give
                                                // "A | B".
                                                if (err != null)
                                                {
                                                    errmsg = string.Join(" | ", err.Trace.Select(trace => trace.ErrorText));
                                                    jsonCards.Last().Exception = errmsg;
                                                    jsonCards.Last().Hint = "Fehler bei der PIN-Verifikation";
                                                }
                                                else
                                                {
                                                    // PinResult is turned into text and compared against
                                                    // "OK" and "REJECTED" below.
                                                    var resultbe = response.PinResult.ToString();
                                                    var leftTries = response.LeftTries;
                                                    // When LeftTries is present, REJECTED is stored as,
                                                    // for example, "VERIFIABLE (Versuche=2)". That text
                                                    // lacks "VERIFIED", so the card is picked up again
                                                    // on a later run. Any other result is stored as it
                                                    // came.
                                                    if (leftTries != null)
                                                    {
                                                        // Karte im DB aktualisieren
                                                        vkarte.PinStatus = $"{((resultbe == "REJECTED") ? $"VERIFIABLE (Versuche={leftTries})" : resultbe)}";
                                                        _dbcontext.KonnektorKarte.Update(vkarte);
                                                        // Saving immediately persists each card's new status
                                                        // even if a later card fails.
                                                        await _dbcontext.SaveChangesAsync();
                                                        // The result line with the remaining tries goes into
                                                        // Exception, and Hint is cleared.
                                                        jsonCards.Last().Exception = $"Ergebnis: {resultbe}, Versuche übrig: {leftTries}";
                                                        jsonCards.Last().PinStatusItem.PinStatus = vkarte.PinStatus;
                                                        jsonCards.Last().Hint = null;
                                                    }
                                                    else
                                                    {
                                                        // Karte im DB aktualisieren
                                                        vkarte.PinStatus = (resultbe == "OK") ? "VERIFIED" : resultbe;
                                                        // The status assigned just above maps OK to
                                                        // VERIFIED, which removes the card from the
                                                        // unverified filter on later runs; other results are
                                                        // stored unchanged.
                                                        _dbcontext.KonnektorKarte.Update(vkarte);
                                                        await _dbcontext.SaveChangesAsync();
                                                        jsonCards.Last().PinStatusItem.PinStatus = vkarte.PinStatus;
                                                        jsonCards.Last().Hint = $"PIN-Verifikation wurde erfolgreich durchgeführt.";
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // GetBaseException yields the innermost exception's
                                                // message rather than that of a wrapping exception.
                                                jsonCards.Last().Exception = ex.GetBaseException().Message;
                                                jsonCards.Last().Hint = "Fehler bei der Pin-Verifikation";
                                            }
                                        }
                                        else
                                        {
                                            // The remote step's own text is shown as the card's
                                            // exception, and no VerifyPin call follows.
                                            jsonCards.Last().Exception = result;
                                            jsonCards.Last().Hint = "Fehler bei der Pin-Verifikation";
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the parameter is not "true" or no context
                                        // was found.
                                        jsonCards.Last().Hint = "SMC-B nicht verifiziert";
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Same base-message handling as the inner catch, covering the lookups,
                            // certificate decoding, parameter parsing and the remote step.
                            jsonCards.Last().Exception = ex.GetBaseException().Message;
                            jsonCards.Last().Hint = "Fehler bei der Pin-Verifikation";
                        }
                        // Reached only when a card did not leave via continue, that is, after a
                        // verification attempt or a caught exception.
                        vCtId = vkarte.CtId;
                    }

                }
            }
            // All lists, including empty ones, go to SetEventResult together with the event
            // parameter.
            JSONEventResult jsonEreignisReturn = SetEventResult(ereignisaktion, ereignisparameter, jsonCardTerminals, jsonKonnektoren, jsonCards);
            return (jsonEreignisReturn, isHintOrException);
        }

    }
}
