/*
 * Reconciles the call contexts of every connector in an event action's group with the contexts
 * stored in the TMS. Each context is a mandant, client system and workplace triple. For each
 * connector it first checks the LAN status and the stored credentials. It then logs in through the
 * client library chosen by the vendor ID, reads the contexts into a common KonnektorKontextView
 * list and drops incomplete entries. SyncTMSKontexteInDatenbank compares that list with the
 * database and writes changes only when applyChanges is true. Each connector yields one
 * JSONKonnektor entry, and SetEventResult wraps the collected entries together with an overall NOK
 * flag.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;
using APISecunetConnector.APIModel;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController
    {
        /// <summary>
        /// Prüft die Konnektoren, sie in der Konnektorgruppe enthalten sind.
        /// Für jeden Konnektor werden Aufrufkontexte vom Konnektor abgefragt. Im TMS benötigte und vorhandene werden abgeglichen. Im TMS nicht existierende oder als deaktiviert geführte Aufrufkontext werden angelegt.
        /// </summary>
        private async Task<(JSONEventResult, bool)> SyncTMSKontexte(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // Receives exactly one entry per connector, whether it failed a precheck, failed the
            // sync or succeeded; an empty group adds a single entry with no connector.
            List<JSONKonnektor> jsonKonnektoren = new List<JSONKonnektor>();
            // IsNok is set by every failure and also by any difference found, even after the
            // difference is applied. warning is set only for differences and later forces the
            // event status to NOK.
            bool IsNok = false;
            bool warning = false;
            // Selects connectors whose ids appear in KonnektorGruppe rows for the action's group
            // with Gruppentyp "Konnektor". Ordering by Bezeichnung fixes the order of the result
            // entries and of the log lines.
            List<Konnektor.Models.Konnektor> konnektoren = await _dbcontext.Konnektor.Where(k => _dbcontext.KonnektorGruppe.Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select(g => g.KonnektorId).Contains(k.KonnektorId)).OrderBy(k => k.Bezeichnung).ToListAsync();
            // The event's first parameter supplies the default for applyChanges and is also handed
            // to SetEventResult.
            Ereignisparameter? queryReturnEreignisparameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();
            // Stays true when neither the action nor the event parameter supplies a value, so
            // syncing applies changes by default.
            bool applyChanges = true;
            // An action value takes precedence over the parameter default, and the comparison
            // ignores case. Any text other than "true" disables applying, so "TRUE" enables it
            // while "1" or "yes" turns it off.
            if (ereignisaktion.Parameterwert != null)
            { string? parameterValueString = ereignisaktion.Parameterwert?.ToLower(); applyChanges = parameterValueString == "true"; }
            else if (queryReturnEreignisparameter != null)
            { string? parameterValueString = queryReturnEreignisparameter.Parameterdefault?.ToLower(); applyChanges = parameterValueString == "true"; }
            // An empty group is reported as a failure rather than as a silent success.
            if (konnektoren.Count == 0)
            {
                // Uses the loaded Gruppe navigation property if present, otherwise queries the
                // name, and falls back to an empty string so the messages still build.
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string message = "Derzeit sind keine Konnektoren in dieser Gruppe " + gruppenname + " enthalten.";
                string fehler = "Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe " + gruppenname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // Füge das Ergebnis zu jsonKonnektoren hinzu
                jsonKonnektoren.Add(SetKonnektorStatus(null, null, fehler, message));
                IsNok = true;
            }
            else
            {
                // Default timeout passed to every vendor client's CreateClient when the configured
                // value is missing or not an integer.
                int apiTimeout = 30000;
                // Reads the KonnektorAPITimeout parameter, passing the default as its fallback
                // arguments.
                string? configTimeout = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", apiTimeout.ToString(), apiTimeout.ToString());
                // A non-numeric value such as "abc" fails TryParse and leaves 30000 in place.
                if (Int32.TryParse(configTimeout, out int parsedTimeout)) { apiTimeout = parsedTimeout; }
                // Connectors are processed one after another, and a failure on one only records
                // its error before moving on to the next.
                foreach (Konnektor.Models.Konnektor konnektor in konnektoren)
                {
                    string? errorMessage = null;
                    // The product vendor ID selects the client library below; a missing product
                    // info row gives null and ends in the unsupported-vendor message.
                    string? vendorId = await _dbcontext.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
                    List<KonnektorKontextView> foundEntries = new List<KonnektorKontextView>();
                    // Offline connectors and connectors without a user or password are reported
                    // and skipped before any network call is made.
                    if (!konnektor.LANStatus) { errorMessage = "Konnektor ist offline (LAN-Status), die Kontexte konnten nicht abgeglichen werden."; jsonKonnektoren.Add(SetKonnektorStatus(konnektor, null, null, errorMessage)); IsNok = true; continue; }
                    string? Benutzer = konnektor.Benutzer;
                    if (Benutzer == null) { errorMessage = "Benutzer im Konnektor nicht gesetzt"; jsonKonnektoren.Add(SetKonnektorStatus(konnektor, null, null, errorMessage)); IsNok = true; continue; }
                    string? Passwort = konnektor.Passwort;
                    if (Passwort == null) { errorMessage = "Passwort im Konnektor nicht gesetzt"; jsonKonnektoren.Add(SetKonnektorStatus(konnektor, null, null, errorMessage)); IsNok = true; continue; }

                    // Rise delivers its contexts nested as mandants with their client system
                    // workplaces, and these are flattened into one list.
                    if (vendorId == KonnektorProvider.getProviderIdRise())
                    {
                        try
                        {
                            // A fresh client is created for each connector, addressed by its IP
                            // address and limited by the configured timeout.
                            RiseConnector.CAPIControllers.CAPIBibliothekRise rise_controller = new RiseConnector.CAPIControllers.CAPIBibliothekRise(konnektor.IPAddress);
                            rise_controller.CreateClient(apiTimeout);
                            // A failed login stores the client's reason phrase as the error, and
                            // no contexts are read.
                            if (await rise_controller.Login(Benutzer, Passwort))
                            {
                                //Login erfolgreich
                                if (rise_controller.getPasswordChange()) { errorMessage = "Der Konnektor verlangt einen Passwortwechsel für den hinterlegten Benutzer."; }
                                else if (await rise_controller.AskForInfoModel())
                                {
                                    // A null info model or null mandant and workplace lists simply
                                    // add nothing, which later produces the "keine Kontexte"
                                    // error.
                                    RiseConnector.APIModel.CAPIJsonRiseInfomodell? infomodell = rise_controller.getInfoModel();
                                    if (infomodell != null)
                                    {
                                        if (infomodell.mandants != null)
                                        {
                                            foreach (RiseConnector.APIModel.CAPIJsonRiseMandant mandant in infomodell.mandants)
                                            {
                                                if (mandant.clientSystemWorkplaces != null)
                                                {
                                                    foreach (RiseConnector.APIModel.CAPIJsonRiseClientSystemWorkplace cswp in mandant.clientSystemWorkplaces)
                                                    {
                                                        // Rise supplies no separate internal ids, so the
                                                        // external ids are reused as the internal ones.
                                                        foundEntries.Add(new KonnektorKontextView
                                                        { MandantId = mandant.mandantId, 
                                                          MandantInternalId = mandant.mandantId, 
                                                          ClientSystemId = cswp.clientSystemId, 
                                                          ClientSystemInternalId = cswp.clientSystemId, 
                                                          WorkplaceId = cswp.workplaceId, 
                                                          WorkplaceInternalId = cswp.workplaceId
                                                        });
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The info model request failed after a successful login.
                                    errorMessage = rise_controller.getReasonPhrase(asText: true);
                                }
                            } 
                            else { errorMessage = rise_controller.getReasonPhrase(asText: true); }
                                        
                            rise_controller = null; //sonst steht der Konnektor auf "belegt"
                        }
                        catch (Exception ex)
                        {
                            // Any exception from creating the client, logging in or reading the
                            // contexts becomes this connector's error message, and the loop
                            // continues with the next connector.
                            errorMessage = ex.Message;
                        }
                    }
                    else if (vendorId == KonnektorProvider.getProviderIdSecunet() || vendorId == KonnektorProvider.getProviderIdeHex())   //SecunetConnector oder eHex
                    {
                        // Secunet and eHex connectors share the same client library and call
                        // sequence.
                        try
                        {
                            SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet secunet_controller = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(konnektor.IPAddress);
                            secunet_controller.CreateClient(apiTimeout);
                            // BenutzerAnmelden is the login call here; on failure the reason
                            // phrase is requested with false instead of asText: true.
                            if (await secunet_controller.BenutzerAnmelden(Benutzer, Passwort))
                            {
                                //Login erfolgreich
                                if (secunet_controller.getPasswordChange()) { errorMessage = "Der Konnektor verlangt einen Passwortwechsel für den hinterlegten Benutzer."; }
                                else if (await secunet_controller.AufrufkontexteLesen())
                                { 
                                    // Unlike the other two branches, this mapping carries distinct
                                    // internal ids for the mandant, the client system and the
                                    // workplace.
                                    List<CAPIAufrufkontextMapping>? mappings = secunet_controller.GetAufrufkontexteMapping();
                                    if (mappings != null)
                                    {
                                        // Each mapping becomes one context entry, and a null
                                        // mapping list adds nothing.
                                        foreach (CAPIAufrufkontextMapping context in mappings)
                                        {
                                            foundEntries.Add(new KonnektorKontextView
                                            { MandantId = context.mandantId,
                                              MandantInternalId = context.mandantInternalId,
                                              ClientSystemId = context.clientSystemId,
                                              ClientSystemInternalId = context.clientSystemInternalId,
                                              WorkplaceId = context.arbeitsplatzId,
                                              WorkplaceInternalId = context.arbeitsplatzInternalId
                                            });
                                        }
                                    }



                                }
                                else { errorMessage = secunet_controller.GetReasonPhrase(asText:true); }
                                    
                            }
                            else { errorMessage = secunet_controller.GetReasonPhrase(false); }
                            secunet_controller = null; //sonst steht der Konnektor auf "belegt"
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.Message;
                        }
                    }
                    else if (vendorId == KonnektorProvider.getProviderIdKoCo())  //KoCo-Konnektor
                    {
                        try
                        {
                            // In the KoCo branch, each CSAPS container of the info model yields
                            // exactly one context built from ID_M, ID_CS and ID_AP.
                            KoCoConnector.CAPIControllers.CAPIBibliothekKoCo KoCo_controller = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(konnektor.IPAddress);
                            KoCo_controller.CreateClient(apiTimeout);
                            if (await KoCo_controller.Login(Benutzer, Passwort))
                            {
                                //Login erfolgreich
                                if (KoCo_controller.getPasswordChange()) { errorMessage = "Der Konnektor verlangt einen Passwortwechsel für den hinterlegten Benutzer."; }
                                else if (await KoCo_controller.AskForInfoModel())
                                {
                                    KoCoConnector.APIModel.CAPIJsonKoCoInfomodell? infomodell = KoCo_controller.GetInfoModel();
                                    if (infomodell != null)
                                    {
                                        if (infomodell.CSAPS != null)
                                        {
                                            // As with Rise, there are no separate internal ids, so
                                            // the external ids fill both fields.
                                            foreach (KoCoConnector.APIModel.CAPIJsonKoCoCSAPS container in infomodell.CSAPS)
                                            {
                                                // Arbeitsplatze gemappt, Clientsysteme sind im KoCo immer von Clientsystem, zwischen clientsystem und Workplace steht der SMB, den es eigentlich bei allen Konnektoren gibt aber im Rise nicht ausgewertet wird (weil dort Client/Workplace immer im selben Stapel sind)
                                                foundEntries.Add(new KonnektorKontextView
                                                { 
                                                    MandantId = container.ID_M, 
                                                    MandantInternalId = container.ID_M, 
                                                    ClientSystemId = container.ID_CS,
                                                    ClientSystemInternalId = container.ID_CS,
                                                    WorkplaceId = container.ID_AP, 
                                                    WorkplaceInternalId = container.ID_AP
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The info model request failed after a successful login.
                                    errorMessage = KoCo_controller.GetReasonPhrase(asText: true);
                                }
                            }
                            else { errorMessage = KoCo_controller.GetReasonPhrase(asText: false); }
                            KoCo_controller = null; //sonst steht der Konnektor auf "belegt"
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.Message;
                        }
                    }
                    else
                    {
                        // Any vendor ID not matched above, including null, ends up here.
                        errorMessage = "Konnektorhersteller wird nicht unterstützt!";
                    }
                    // unvollständige Daten entfernen
                    int removed = foundEntries.RemoveAll(k => string.IsNullOrEmpty(k.MandantId) ||
                                                              string.IsNullOrEmpty(k.ClientSystemId) ||
                                                              string.IsNullOrEmpty(k.WorkplaceId));
                    // Before this check, entries with an empty mandant, client system or workplace
                    // id are discarded and counted in removed. For example, 3 entries of which one
                    // lacks a WorkplaceId give removed = 1, leaving 2. When nothing usable remains
                    // and no earlier error exists, this becomes an error, and the word
                    // "vollständigen" is added only if something was removed.
                    if (errorMessage == null && foundEntries.Count == 0)
                    {
                        errorMessage = $"Konnektor {konnektor.Bezeichnung} hat keine {(removed > 0 ? "vollständigen " : "")}Kontexte geliefert!";
                    }
                    // Stays null whenever an error is already known, because the database is never
                    // touched in that case.
                    JSONKonnektorContextInfos? contextinfos = null;
                    if (errorMessage == null)
                    {
                        try
                        {
                            // Passes applyChanges as syncKontexte. Exceptions are reduced to the
                            // innermost exception's message so that database errors show their
                            // actual cause.
                            contextinfos = await SyncTMSKontexteInDatenbank(_dbcontext, konnektor, foundEntries, syncKontexte: applyChanges);
                        }
                        catch (Exception e)
                        {
                            errorMessage = e.GetBaseException().Message;
                        }

                    }
                    // A failed connector gets an error log line and a status entry without context
                    // details.
                    if (errorMessage != null || contextinfos == null)
                    {
                        Log.Error("MonitoringServiceController => SyncTMSKontexte: Kontextabgleich für Konnektor \"{Konnektor}\" fehlgeschlagen: {Fehler}", konnektor.Bezeichnung, errorMessage);
                        jsonKonnektoren.Add(SetKonnektorStatus(konnektor, null, null, errorMessage));
                        IsNok = true;
                    } else
                    {
                        // NewContexts holds contexts found only on the connector, and
                        // ContextsOnlyInTMS holds contexts the connector no longer reports.
                        int newContexts = contextinfos.NewContexts.Count;
                        int contextsToTMS = contextinfos.ContextsOnlyInTMS.Count;
                        string? message = null;
                        // When there are no differences, the message names the number of connector
                        // contexts and uses the singular wording when that number is exactly 1.
                        if (newContexts == 0 && contextsToTMS == 0)
                        {
                            if (contextinfos.ContextsOnKonnektor == 1)
                            { message = "Der einzige Kontext des Konnektors ist im TMS bekannt."; } 
                            else
                            { message = $"Alle {contextinfos.ContextsOnKonnektor} Kontexte des Konnektors sind im TMS bekannt."; }
                        } else
                        {
                            // Collects one phrase per kind of difference, worded according to
                            // whether the changes were applied.
                            List<string> parts = new List<string>();
                            if (newContexts > 0) {
                                if (applyChanges)
                                {
                                    parts.Add(newContexts == 1 ? "1 fehlender Kontext wurde im TMS übernommen" : $"{newContexts} fehlende Kontexte wurden im TMS übernommen");
                                }
                                else
                                {
                                    parts.Add(newContexts == 1 ? "1 fehlender Kontext" : $"{newContexts} fehlende Kontexte");
                                }
                            }
                            if (contextsToTMS > 0) {
                                if (applyChanges)
                                {
                                    parts.Add(contextsToTMS == 1 ? "1 im Konnektor nicht mehr vorhandener Kontext wurde im TMS gelöscht" : $"{contextsToTMS} im Konnektor nicht mehr vorhandene Kontexte wurden im TMS gelöscht");
                                }
                                else
                                {
                                    parts.Add(contextsToTMS == 1 ? "1 nur im TMS vorhandener Kontext" : $"{contextsToTMS} nur im TMS vorhandene Kontexte");
                                }
                            }
                            // With changes applied, the phrases are joined by a comma and end in a
                            // period. Without them, they are joined by "und" and marked as not
                            // applied. For example, 2 new contexts and 1 TMS-only context with
                            // applying off give "2 fehlende Kontexte und 1 nur im TMS vorhandener
                            // Kontext gefunden, aber nicht abgeglichen (Abgleich deaktiviert)."
                            if (applyChanges)
                            {
                                message = String.Join(", ", parts) + ".";
                            }
                            else
                            {
                                message = String.Join(" und ", parts) + " gefunden, aber nicht abgeglichen (Abgleich deaktiviert).";
                            }
                            // Warnung statt OK
                            warning = true;
                            // Differences count as NOK even when they were applied, so the event
                            // still shows that the TMS had diverged.
                            IsNok = true;
                        }
                        // The note about ignored incomplete entries is added to both the success
                        // and the difference messages.
                        if (removed > 0) {
                            string unvollstaendig = $"{removed} {(removed == 1 ? "unvollständiger Kontext wurde" : "unvollständige Kontexte wurden")} vom Konnektor geliefert und ignoriert.";
                            message = (message == null) ? unvollstaendig : (message + " " + unvollstaendig);
                        }
                        // errorMessage is always null in this branch, and concatenating null
                        // yields an empty string, so Trim leaves just the message.
                        string combinedMessage = ((errorMessage + " " + message).Trim());
                        Log.Information("MonitoringServiceController => SyncTMSKontexte: Konnektor \"{Konnektor}\": {Ergebnis}", konnektor.Bezeichnung, combinedMessage);
                        JSONKonnektor jsonKonnektor = SetKonnektorStatus(konnektor,null, message, errorMessage);
                        // Attaching the context details lets the result carry the counts and lists
                        // returned by the database sync.
                        jsonKonnektor.Kontexte = contextinfos;
                        jsonKonnektoren.Add(jsonKonnektor);
                    }
                }
            }


            // Builds the event result from all per-connector entries.
            var ereignisResult = SetEventResult(ereignisaktion, queryReturnEreignisparameter, null, jsonKonnektoren, null);
            // Forces the event status to NOK whenever any connector showed differences, regardless
            // of the status SetEventResult derived.
            if (warning)
            {
                ereignisResult.Event.Status = "NOK";
            }

            // The returned flag is true if the group was empty or if any connector failed or
            // showed differences.
            return (ereignisResult, IsNok);
        }
    }
    
}
