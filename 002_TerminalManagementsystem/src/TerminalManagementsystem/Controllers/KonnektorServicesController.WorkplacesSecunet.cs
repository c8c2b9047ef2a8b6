/*
 * Pushes workplace and client (Mandant) card-terminal assignments to a Secunet connector through a
 * CAPIBibliothekSecunet client. Each overload logs in, reads the connector's info model, edits its
 * workplaces and clients in memory, and sends every changed object back with
 * ArbeitsplatzAktualisieren or MandantAktualisieren. The first overload changes only the links of
 * the one terminal whose MAC address is given. The second rebuilds every workplace and client from
 * hostname lists. Both collect HTML result lines separated by <br/> and return them with an error
 * text; any exception is turned into that error text.
 */
#nullable disable
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Net.Sockets;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Works on a single terminal, found by MAC address, and adds or removes only that
        /// terminal's local, remote and remote-PIN links. Links to other terminals are left alone,
        /// except that a workplace's existing remote-PIN pairing is replaced when this terminal
        /// takes it over.
        /// </summary>
        private async Task<(string, string)> SetWorkplacesForSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string macaddress, List<GetWorkplaces> workplaces)
        {
            // Either value may stay null, so the caller receives a null message, a null error, or
            // both texts.
            string message = null;
            string errormessage = null;
            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                // The client must exist before the login call, so this comes first; its timeout is
                // whatever apiTimeout returns.
                capi.CreateClient(await apiTimeout());

                //anmelden
                var resultLogin = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);

                if(resultLogin)
                {
                    // Stays null when the terminal list cannot be read or no terminal matches, and
                    // the info-model branch below is then skipped.
                    string internalid = null;

                    //Kartenterminal lesen
                    bool kartenterminalReturn = await capi.KartenterminalLesen();
                    if(kartenterminalReturn)
                    {
                        var kartenterminals = capi.GetKartenterminals();
                        // The MAC comparison ignores case, so "AA:BB" matches "aa:bb". The first
                        // match wins, and null results when there is none.
                        internalid = kartenterminals.Where(m => m.macAddress.ToLower() == macaddress.ToLower()).Select(m => m.internalId).FirstOrDefault();
                    }
                    //Infomodell lesen
                    bool infomodellReturn = await capi.InfomodellLesen();

                    // The else branch is taken both when the read fails and when no terminal was
                    // matched, so both cases report the same info-model error.
                    if(infomodellReturn && internalid != null)
                    {
                        var infomodell = capi.GetInfomodell();

                        //arbeitsplaetze bearbeiten
                        foreach(var workplace in workplaces)
                        {
                            bool updateArbeitsplatz = false;
                            // Workplace ids in the input that are missing from the info model are
                            // skipped silently.
                            var ap = infomodell.arbeitsplaetze.Where(m => m.arbeitsplatzId == workplace.workplaceid).FirstOrDefault();
                            if(ap != null)
                            {
                                if(ap.localCardTerminalInternalIds.Contains(internalid))
                                {
                                    // The whole input list is searched, not just this entry. If
                                    // the same workplace id appears twice, one entry with apisin
                                    // true keeps the link. For example, entries (W1, false) and
                                    // (W1, true) leave W1 linked.
                                    if(!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin == true).Any())
                                    {
                                        ap.localCardTerminalInternalIds.Remove(internalid);
                                        message = message + "Das Kartenterminal wurde aus der lokalen Zuordnung zum Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                        updateArbeitsplatz = true;
                                    }
                                }
                                else
                                {
                                    if(workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin == true).Any())
                                    {
                                        ap.localCardTerminalInternalIds.Add(internalid);
                                        message = message + "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als lokal zugeordnet.<br/>";
                                        updateArbeitsplatz = true;
                                    }
                                }

                                // Same logic as the local list, but driven by apisein.
                                if(ap.remoteCardTerminalInternalIds.Contains(internalid))
                                {
                                    if(!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein == true).Any())
                                    {
                                        ap.remoteCardTerminalInternalIds.Remove(internalid);
                                        message = message + "Das entfernte Kartenterminal wurde vom Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                        updateArbeitsplatz = true;
                                    }
                                }
                                else
                                {
                                    if(workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein == true).Any())
                                    {
                                        ap.remoteCardTerminalInternalIds.Add(internalid);
                                        message = message + "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als entfernt zugeordnet.<br/>";
                                        updateArbeitsplatz = true;
                                    }
                                }
                                // Only workplaces whose lists actually changed are sent back to
                                // the connector.
                                if(updateArbeitsplatz)
                                {
                                    await capi.ArbeitsplatzAktualisieren(ap.internalId, ap);
                                }
                            }
                        }

                        //mandanten bearbeiten
                        foreach(var mandantid in workplaces.Select(m => m.mandantid).Distinct().ToList())
                        {
                            // Client ids from the input that the info model does not contain are
                            // skipped.
                            var mnd = infomodell.mandanten.Where(m => m.mandantId == mandantid).FirstOrDefault();
                            if(mnd != null) 
                            {
                                bool updateMandant = false;
                                var objwpl = workplaces.Where(m => m.mandantid == mandantid).ToList();

                                // The client keeps the terminal assignment as long as at least one
                                // of its workplace entries sets any of the three flags. A null
                                // flag counts as not set.
                                if(objwpl.Where(c => c.apisin == true || c.apisein == true || c.apisrpin == true).Any())
                                {
                                    
                                    if(!mnd.assignedCardTerminalInternalIds.Contains(internalid))
                                    {
                                        mnd.assignedCardTerminalInternalIds.Add(internalid);
                                        message = message + "Das Kartenterminal wurde dem Mandanten \"" + mandantid + "\" zugeordnet.<br/>";
                                        updateMandant = true;
                                    }

                                    foreach(var wpl in objwpl)
                                    {
                                        // Remote-PIN pairs reference the workplace's internal id,
                                        // so the input's workplace id is translated here. Unknown
                                        // workplaces are skipped.
                                        string? internalap = infomodell.arbeitsplaetze.Where(m => m.arbeitsplatzId == wpl.workplaceid).Select(a => a.internalId).FirstOrDefault();
                                        if(internalap != null)
                                        {
                                            // Looks for an existing pair of this workplace with
                                            // this terminal.
                                            var rpin = mnd.remotePinCardTerminals.Where(r => r.arbeitsplatzInternalId == internalap).Where(r => r.cardTerminalInternalId == internalid).FirstOrDefault();
                                            if(rpin != null)
                                            {
                                                // GetValueOrDefault treats a null flag as false, so
                                                // a null apisrpin also removes the pair.
                                                if(!wpl.apisrpin.GetValueOrDefault())
                                                {
                                                    mnd.remotePinCardTerminals.Remove(rpin);
                                                    message = message + "Das Remote-PIN Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                                    updateMandant = true;
                                                }
                                            }
                                            else
                                            {
                                                if(wpl.apisrpin.GetValueOrDefault())
                                                {
                                                    // A workplace keeps one remote-PIN terminal here.
                                                    // Only the first existing pair for the workplace is
                                                    // removed before this terminal's pair is added.
                                                    var rmPinKt = mnd.remotePinCardTerminals.Where(c => c.arbeitsplatzInternalId == internalap).FirstOrDefault();
                                                    if(rmPinKt != null)
                                                    {
                                                        mnd.remotePinCardTerminals.Remove(rmPinKt);
                                                        // First() throws when no terminal in the info model
                                                        // has the removed pair's id. The catch below then
                                                        // reports it, and later edits to this client are not
                                                        // sent.
                                                        string bemerkung = infomodell.kartenTerminals.Where(c => c.internalId == rmPinKt.cardTerminalInternalId).Select(c => c.hostname).First();
                                                        message += $"Das Remote-PIN Kartenterminal \"{bemerkung}\" wurde aus der Zuordnung zum Mandanten \"{mandantid}\" und zum Arbeitsplatz \"{wpl.workplaceid}\" entfernt.<br/>";
                                                    }
                                                    // The new pair is built with this connector API's
                                                    // model type and holds only the two internal ids.
                                                    mnd.remotePinCardTerminals.Add(new APISecunetConnector.APIModel.CAPIRemotePinCardTerminals { arbeitsplatzInternalId = internalap, cardTerminalInternalId = internalid });
                                                    message += $"Das Remote-PIN Kartenterminal wurde dem Mandanten \"{mandantid}\" und dem Arbeitsplatz \"{wpl.workplaceid}\" zugeordnet.<br/>";
                                                    updateMandant = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No workplace of this client wants the terminal, so the
                                    // assignment and all remote-PIN pairs using the terminal are
                                    // removed.
                                    if(mnd.assignedCardTerminalInternalIds.Contains(internalid))
                                    {
                                        mnd.assignedCardTerminalInternalIds.Remove(internalid);
                                        message = message + "Das Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                    }
                                    if(mnd.remotePinCardTerminals.Where(c => c.cardTerminalInternalId == internalid).Any())
                                    {
                                        mnd.remotePinCardTerminals.RemoveAll(c => c.cardTerminalInternalId == internalid);
                                        message = message + "Das Kartenterminal wurde aus der Remote-PIN Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                    }
                                    // Set even when nothing was removed, so this client is always
                                    // sent back in this branch.
                                    updateMandant = true;
                                }
                                if(updateMandant)
                                {
                                    await capi.MandantAktualisieren(mnd.internalId, mnd);
                                }
                            }
                        }
                    }
                    else
                    {
                        // += on a null string gives just the appended text, so this equals a plain
                        // assignment here.
                        errormessage += "Das Infomodell konnte nicht ausgelesen werden.";
                    }
                    // Only reached after a successful login.
                    if(message == null && errormessage == null)
                    {
                        message = "Es wurde keine Änderung der Arbeitsplatzzuweisung durchgeführt!";
                    }
                }
                else
                {
                    // Uses the connector's reason phrase for the failed login. The message stays
                    // null.
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.GetReasonPhrase(true);
                }
            }
            catch(Exception ex)
            {
                // Updates already sent before the exception stay in effect. Any message text
                // gathered so far is still returned with this error.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }

        /// <summary>
        /// Replaces the assignments of every workplace and client in the info model with the state
        /// described by the input's hostname lists. Anything the input does not mention is cleared,
        /// not kept.
        /// </summary>
        private async Task<(string, string)> SetWorkplacesForSecunetKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, List<GetWorkplaces> workplaces)
        {
            string message = null;
            string errormessage = null;
            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                capi.CreateClient(await apiTimeout());

                //anmelden
                var resultLogin = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);

                if(resultLogin)
                {
                    //Infomodell lesen
                    bool infomodellReturn = await capi.InfomodellLesen();

                    // As in the other overload, a failed read sets an error.
                    if(infomodellReturn)
                    {
                        var infomodell = capi.GetInfomodell();
                        // Every workplace is rewritten and sent, even when its lists do not
                        // change.
                        foreach(var infoap in infomodell.arbeitsplaetze)
                        {
                            // Hostnames from lokalkts of all input entries for this workplace are
                            // mapped to internal terminal ids. Duplicates are removed, and
                            // hostnames without a matching terminal are dropped. A workplace with
                            // no input entry ends up with an empty list.
                            infoap.localCardTerminalInternalIds = workplaces.Where(a => a.workplaceid == infoap.arbeitsplatzId).SelectMany(a => infomodell.kartenTerminals.Where(b => a.lokalkts.Contains(b.hostname)).Select(b => b.internalId)).Distinct().ToList();
                            // Same mapping for remote terminals, driven by entferntkts.
                            infoap.remoteCardTerminalInternalIds = workplaces.Where(a => a.workplaceid == infoap.arbeitsplatzId).SelectMany(a => infomodell.kartenTerminals.Where(b => a.entferntkts.Contains(b.hostname)).Select(b => b.internalId)).Distinct().ToList();

                            await capi.ArbeitsplatzAktualisieren(infoap.internalId, infoap);
                            message = message + "Der Arbeitsplatz " + infoap.arbeitsplatzId + " wurde aktualisiert.<br/>";
                        }

                        foreach(var infomnd in infomodell.mandanten)
                        {
                            // The client's assigned terminals are the union of the local and
                            // remote hostnames of all its input entries. Remote-PIN hostnames
                            // alone do not create an assignment.
                            infomnd.assignedCardTerminalInternalIds = workplaces.Where(a => a.mandantid == infomnd.mandantId).SelectMany(a => infomodell.kartenTerminals.Where(b => a.lokalkts.Concat(a.entferntkts).Contains(b.hostname)).Select(b => b.internalId)).Distinct().ToList();
                            // Builds one pair per remote-PIN hostname and workplace. First()
                            // throws when an input workplace id is not in the info model. The
                            // exception is caught below, and any objects sent before it stay
                            // updated.
                            var rpin = workplaces.Where(a => a.mandantid == infomnd.mandantId).SelectMany(a => infomodell.kartenTerminals.Where(b => a.rpinkts.Contains(b.hostname)).Select(b => new APISecunetConnector.APIModel.CAPIRemotePinCardTerminals { arbeitsplatzInternalId = infomodell.arbeitsplaetze.Where(c => c.arbeitsplatzId == a.workplaceid).Select(c => c.internalId).First(), cardTerminalInternalId = b.internalId })).ToList();

                            // Existing remote-PIN pairs are dropped, so the result holds only
                            // pairs built from the input.
                            infomnd.remotePinCardTerminals = new();

                            foreach(var rpinkt in rpin)
                            {
                                // Skips a pair already added, for example when two input entries
                                // for the same workplace list the same rpinkts hostname.
                                if(!infomnd.remotePinCardTerminals.Where(a => a.arbeitsplatzInternalId == rpinkt.arbeitsplatzInternalId).Where(a => a.cardTerminalInternalId == rpinkt.cardTerminalInternalId).Any())
                                {
                                    infomnd.remotePinCardTerminals.Add(rpinkt);
                                }
                            }

                            // Every client is sent, including those with no input entries, which
                            // are left with empty assignments.
                            await capi.MandantAktualisieren(infomnd.internalId, infomnd);
                            message = message + "Der Mandant " + infomnd.mandantId + " wurde aktualisiert.<br/>";

                        }
                    }
                    else
                    {
                        // The message stays null here because no update has been attempted yet.
                        errormessage = "Das Infomodell konnte nicht ausgelesen werden.";
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.GetReasonPhrase(true);
                }
            }
            catch(Exception ex)
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            // In this overload a successful run with an empty info model returns two nulls.
            return (message, errormessage);
        }
    }
}
