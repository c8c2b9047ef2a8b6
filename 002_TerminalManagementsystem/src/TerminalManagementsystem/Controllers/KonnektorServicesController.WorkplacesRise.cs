/*
 * Writes workplace-to-card-terminal assignments into the info model of a RISE connector by logging
 * in, reading the model, changing it in memory and storing it back. One overload adds or removes a
 * single terminal, found by its MAC address, according to per-workplace flags. The other rebuilds
 * every workplace and mandant assignment from lists of terminal host names. Both return a tuple of
 * (info text, error text), where each text is built from HTML lines ending in "<br/>". Failures in
 * login, reading or storing, and any exception, go into the error text.
 */
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// RISE: Zuordnung von Arbeitsplätzen zu Kartenterminals [GUI-SERVICE-API]
        /// </summary>
        /// <param name="con">Instanz der Konnektor-Klasse</param>
        /// <param name="macaddress">MAC-Adresse des lokalen Kartenterminals</param>
        /// <param name="workplaces">Arbeitsplatzinfos</param>
        /// <returns>Infotext, Fehlertext die erstellt oder aufgetreten sind</returns>
        private async Task<(string, string)> SetWorkplacesForRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string macaddress, List<GetWorkplaces> workplaces)
        {
            // Stays null until something in the model is changed; the null check before storing
            // relies on this.
            string message = null;
            string errormessage = null;

            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);

            try
            {
                // The client must exist before Login and every later call on capi.
                capi.CreateClient(await apiTimeout());

                // Uses the credentials stored on the connector; a false result is reported with
                // the client's reason phrase.
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    // Stays null if the terminal list cannot be fetched or no terminal matches the
                    // MAC address.
                    string internalid = null;

                    if (await capi.KartenterminalAbrufen())
                    {
                        var cts = capi.getKartenterminals();

                        // The comparison ignores case, so "AA:BB:CC" matches "aa:bb:cc"; if
                        // several terminals match, the first one's CTID is used.
                        internalid = cts.Where(k => k.MAC_ADDRESS.ToLower() == macaddress.ToLower()).Select(k => k.CTID).FirstOrDefault();
                    }

                    // Both a readable model and a resolved terminal are required; a missing
                    // terminal also leads to the "Infomodell konnte nicht ausgelesen werden" text.
                    if (await capi.AskForInfoModel() && internalid != null)
                    {
                        var infomodel = capi.getInfoModel();

                        foreach (var workplace in workplaces)
                        {
                            // Input workplaces that do not exist in the model are skipped without
                            // a message.
                            var infoap = infomodel.workplaces.Where(m => m.workplaceId == workplace.workplaceid).FirstOrDefault();

                            if (infoap != null)
                            {
                                if (infoap.localCardTerminalIds.Contains(internalid))
                                {
                                    // The check covers every input entry with this workplace id,
                                    // so if one id appears twice, a single apisin true keeps the
                                    // terminal; null counts as false.
                                    if (!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin ?? false).Any())
                                    {
                                        infoap.localCardTerminalIds.Remove(internalid);

                                        message += "Das Kartenterminal wurde aus der lokalen Zuordnung zum Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                    }
                                }
                                else if (workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin ?? false).Any())
                                {
                                    infoap.localCardTerminalIds.Add(internalid);

                                    message += "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als lokal zugeordnet.<br/>";
                                }

                                // The remote list is handled like the local list, but driven by
                                // apisein instead of apisin.
                                if (infoap.remoteCardTerminalIds.Contains(internalid))
                                {
                                    if (!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein ?? false).Any())
                                    {
                                        infoap.remoteCardTerminalIds.Remove(internalid);

                                        message += "Das entfernte Kartenterminal wurde vom Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                    }
                                }
                                else if (workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein ?? false).Any())
                                {
                                    infoap.remoteCardTerminalIds.Add(internalid);

                                    message += "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als entfernt zugeordnet.<br/>";
                                }
                            }
                        }

                        // Each mandant is processed once, even when several input workplaces
                        // belong to it.
                        foreach (var mandantid in workplaces.Select(m => m.mandantid).Distinct().ToList())
                        {
                            var infomnd = infomodel.mandants.Where(m => m.mandantId == mandantid).FirstOrDefault();

                            if (infomnd != null)
                            {
                                List<GetWorkplaces> wpls = workplaces.Where(m => m.mandantid == mandantid).ToList();

                                // If any workplace of the mandant has any of the three flags set,
                                // the terminal stays assigned to the mandant; otherwise the else
                                // branch removes it.
                                if (wpls.Where(c => (c.apisin ?? false) || (c.apisein ?? false) || (c.apisrpin ?? false)).Any())
                                {
                                    if (!infomnd.cardTerminalIds.Contains(internalid))
                                    {
                                        infomnd.cardTerminalIds.Add(internalid);

                                        message += "Das Kartenterminal wurde dem Mandanten \"" + mandantid + "\" zugeordnet.<br/>";
                                    }

                                    foreach (var wpl in wpls)
                                    {
                                        // Looks for a remote-PIN pair that links this exact
                                        // workplace to this terminal.
                                        var rpinct = infomnd.remotePinCardTerminals.Where(r => r.workplaceId == wpl.workplaceid).Where(r => r.cardTerminalId == internalid).FirstOrDefault();

                                        if (rpinct != null)
                                        {
                                            // Only an explicit false removes the pair; null leaves
                                            // it unchanged.
                                            if (wpl.apisrpin == false)
                                            {
                                                infomnd.remotePinCardTerminals.Remove(rpinct);

                                                message += "Das Remote-PIN Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                            }
                                        }
                                        else
                                        {
                                            if (wpl.apisrpin ?? false)
                                            {
                                                // No pair with this terminal exists, so any entry
                                                // found here belongs to another terminal. Only the
                                                // first such entry for the workplace is replaced.
                                                var rmPinKt = infomnd.remotePinCardTerminals.Where(c => c.workplaceId == wpl.workplaceid).FirstOrDefault();

                                                if (rmPinKt != null)
                                                {
                                                    infomnd.remotePinCardTerminals.Remove(rmPinKt);

                                                    // First throws if no terminal in the model has that
                                                    // ctId; the catch below then ends the call without
                                                    // storing.
                                                    string ktname = (from c in infomodel.cardTerminals
                                                                     where c.ctId == rmPinKt.cardTerminalId
                                                                     select c.hostName).First();

                                                    message += $"Das Remote-PIN Kartenterminal \"{ktname}\" wurde aus der Zuordnung zum Mandanten \"{mandantid}\" und zum Arbeitsplatz \"{wpl.workplaceid}\" entfernt.<br/>";
                                                }

                                                // After this step the workplace's remote-PIN entry
                                                // points to this terminal.
                                                infomnd.remotePinCardTerminals.Add(new RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal { workplaceId = wpl.workplaceid, cardTerminalId = internalid });

                                                message += $"Das Remote-PIN Kartenterminal wurde dem Mandanten \"{mandantid}\" und dem Arbeitsplatz \"{wpl.workplaceid}\" zugeordnet.<br/>";
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No workplace of this mandant wants the terminal any more, so
                                    // it leaves the mandant's list.
                                    if (infomnd.cardTerminalIds.Contains(internalid))
                                    {
                                        infomnd.cardTerminalIds.Remove(internalid);

                                        message += "Das Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                    }

                                    if (infomnd.remotePinCardTerminals.Where(r => r.cardTerminalId == internalid).Any())
                                    {
                                        // Removes the terminal's remote-PIN pairs for every
                                        // workplace of the mandant, not only the ones in the
                                        // input.
                                        infomnd.remotePinCardTerminals.RemoveAll(r => r.cardTerminalId == internalid);

                                        message += "Das Kartenterminal wurde aus der Rmote-PIN Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                    }
                                }
                            }
                        }


                        // The model is written back only when at least one change produced a
                        // message.
                        if (message != null)
                        {
                            if (await capi.StoreInfoModel(infomodel))
                            {
                            }
                            else
                            {
                                // The change messages stay in message even though storing failed,
                                // so callers should check the error text first.
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Erstellung Infomodell): " + capi.getReasonPhrase(true);
                            }
                        }
                        else
                        {
                            // Reaching this point means nothing was changed and nothing was
                            // stored.
                            message = "Es wurde keine Änderung der Arbeitsplatzzuweisung durchgeführt!";
                        }
                    }
                    else
                    {
                        // Appending to null yields just this text, because errormessage is still
                        // null here.
                        errormessage += "Das Infomodell konnte nicht ausgelesen werden.";
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.getReasonPhrase(true);
                }
            }
            catch (Exception e)
            {
                // Replaces any earlier error text; message keeps whatever was collected before the
                // exception.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + e.Message;
            }

            // Either element may be null; both can be set when changes were collected but storing
            // failed.
            return (message, errormessage);
        }

        /// <summary>
        /// RISE: Zuordnung von Arbeitsplätzen zu Kartenterminals [GUI-SERVICE-API]
        /// </summary>
        /// <param name="con">Instanz der Konnektor-Klasse</param>
        /// <param name="workplaces">Arbeitsplatzinfos</param>
        /// <returns>Infotext, Fehlertext die erstellt oder aufgetreten sind</returns>
        private async Task<(string, string)> SetWorkplacesForRiseKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, List<GetWorkplaces> workplaces)
        {
            // Unlike the MAC-based overload, this one replaces assignments completely instead of
            // toggling a single terminal.
            string message = null;
            string errormessage = null;

            RiseConnector.CAPIControllers.CAPIBibliothekRise capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);

            try
            {
                // The client is created first, and then login, reading and storing follow in that
                // fixed order.
                capi.CreateClient(await apiTimeout());

                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    if (await capi.AskForInfoModel())
                    {
                        var infomodel = capi.getInfoModel();

                        // Every workplace in the model is rebuilt, so a workplace with no matching
                        // input entry ends up with empty local and remote lists.
                        foreach (var infoap in infomodel.workplaces)
                        {
                            // Host names are mapped to terminal ids. For example, an input entry
                            // for "AP1" whose lokalkts holds "KT-1", with model terminal "KT-1"
                            // having ctId "CT7", gives local ids ["CT7"]. Distinct removes repeats
                            // across duplicate entries.
                            infoap.localCardTerminalIds = workplaces.Where(a => a.workplaceid == infoap.workplaceId).SelectMany(a => infomodel.cardTerminals.Where(b => a.lokalkts.Contains(b.hostName)).Select(b => b.ctId).ToList()).Distinct().ToList();
                            // Works like the local list, but uses entferntkts.
                            infoap.remoteCardTerminalIds = workplaces.Where(a => a.workplaceid == infoap.workplaceId).SelectMany(a => infomodel.cardTerminals.Where(b => a.entferntkts.Contains(b.hostName)).Select(b => b.ctId).ToList()).Distinct().ToList();

                            // A line is added for every workplace whether or not its lists
                            // changed.
                            message += "Der Arbeitsplatz " + infoap.workplaceId + " wurde aktualisiert.<br/>";
                        }

                        foreach (var infomnd in infomodel.mandants)
                        {
                            // The mandant's terminal list is the union of the local and remote
                            // terminals of all its input workplaces.
                            infomnd.cardTerminalIds = workplaces.Where(a => a.mandantid == infomnd.mandantId).SelectMany(a => infomodel.cardTerminals.Where(b => a.lokalkts.Concat(a.entferntkts).Contains(b.hostName)).Select(b => b.ctId).ToList()).Distinct().ToList();
                            // Builds one (workplace, terminal) pair for each host name in rpinkts
                            // that matches a model terminal; duplicates are still present at this
                            // point.
                            var rmPinCts = workplaces.Where(a => a.mandantid == infomnd.mandantId).SelectMany(a => infomodel.cardTerminals.Where(b => a.rpinkts.Contains(b.hostName)).Select(b => new RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal { workplaceId = a.workplaceid, cardTerminalId = b.ctId }).ToList()).ToList();
                            // Existing remote-PIN pairs are discarded and then rebuilt from the
                            // input.
                            infomnd.remotePinCardTerminals = new List<RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal>();

                            foreach (var rpinct in rmPinCts)
                            {
                                // Adds a pair only if the same workplace and terminal combination
                                // is not already in the list.
                                if (!infomnd.remotePinCardTerminals.Where(a => a.workplaceId == rpinct.workplaceId).Where(a => a.cardTerminalId == rpinct.cardTerminalId).Any())
                                {
                                    infomnd.remotePinCardTerminals.Add(rpinct);
                                }
                            }

                            message += "Der Mandant " + infomnd.mandantId + " wurde aktualisiert.<br/>";
                        }

                        // The model is stored unconditionally, even when no assignment actually
                        // changed.
                        if (await capi.StoreInfoModel(infomodel))
                        {
                        }
                        else
                        {
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Erstellung Infomodell): " + capi.getReasonPhrase(true);
                        }
                    }
                    else
                    {
                        // Any earlier text is overwritten here, unlike in the MAC-based overload,
                        // which appends.
                        errormessage = "Das Infomodell konnte nicht ausgelesen werden.";
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.getReasonPhrase(true);
                }
            }
            catch (Exception e)
            {
                // The message may already list workplaces and mandants as updated even when the
                // exception stopped the store.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + e.Message;
            }

            return (message, errormessage);
        }
    }
}
