using APISecunetConnector.APIModel;
using KoCoConnector;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Sockets;
using System.Reflection.Emit;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    // KonnektorServicesController Attribute
    [Authorize]
    public partial class KonnektorServicesController : Controller
    {
		// Hilfsfunktion zur Zuordnung von Arbeitsplätzen und KTs in den Konnektor
		// Parameter: Konnektorobjekt und Liste mit den zuzuordnenden Arbeitsplätzen, verstrickten KTs (RPIN) und verstrickten Mandanten
		// Rückgabe: Aufrufmeldung aus dem Konnektor und ggfs. Fehlermeldung als Tuple
		private async Task<(string message, string errormessage)> SetWorkplacesForKoCoKonnektor(Konnektor con, List<GetWorkplaces> workplaces)
		{
            // Appending to a null string yields only the appended text, so message needs no
            // starting value.
            string message = null;
            string errormessage = null;

			CAPIBibliothekKoCo capi = new(con.IPAddress, null);

            try
            {
                capi.CreateClient(await apiTimeout());
                // If login or the info model request returns false, nothing is stored and an
                // error message is returned.
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    // Infomodell abrufen
                    if (await capi.AskForInfoModel())
                    {
                        CAPIJsonKoCoInfomodell infomodell = capi.GetInfoModel();
                        // Kartenterminals des Konnektors abrufen
                        if (await capi.KartenterminalAbrufen())
                        {
                            List<CAPIJsonKoCoKARTENTERMINAL> kts = capi.GetKartenterminals();

                            // Each hostname is resolved to its terminal id with First(), so a
                            // hostname the connector does not list throws; the catch below reports
                            // it and the info model is never stored. ToList runs all lookups
                            // before any list in the model is emptied.
                            List<CAPIJsonKoCoKT2AP> kt2aps = workplaces.SelectMany(a => a.lokalkts.Select(b => new CAPIJsonKoCoKT2AP()
                                { ID_L = a.workplaceid, ID_R = kts.Where(c => c.HOSTNAME == b).Select(c => c.CTID).First() }
                            )).ToList();
                            // Alle Zuordnungen für Arbeitsplätze und lokale KT entfernen
                            infomodell.KT2AP = new List<CAPIJsonKoCoKT2AP>();
                            
                            // Alle neuen Zuordnungen für Arbeitsplätze und lokale KT in das Infomodell übernehmen
                            foreach (CAPIJsonKoCoKT2AP kt2ap in kt2aps)
                            {
                                // The lists are emptied and rebuilt, so the stored model holds
                                // exactly the assignments of the given workplaces, and workplaces
                                // left out of the parameter lose all of theirs. This check drops
                                // duplicate pairs, such as a hostname listed twice for one
                                // workplace.
                                if (!(infomodell.KT2AP.Where(a => a.ID_L == kt2ap.ID_L).Where(a => a.ID_R == kt2ap.ID_R).Any()))
                                {
                                    // Neuen Eintrag einfügen
                                    infomodell.KT2AP.Add(kt2ap);
                                }
                            }
                            // Alle entfernten KT, die für den Arbeitsplätz in Frage kommen, holen
                            List<CAPIJsonKoCoKTE2AP> kte2aps = workplaces.SelectMany(a => a.entferntkts.Select(b => new CAPIJsonKoCoKTE2AP()
                                { ID_L = a.workplaceid, ID_R = kts.Where(c => c.HOSTNAME == b).Select(c => c.CTID).First() }
                            )).ToList();

                            // Alle Zuordnungen für Arbeitsplätze und entfernte KT entfernen
                            infomodell.KTE2AP = new List<CAPIJsonKoCoKTE2AP>();
                            
                            // Alle neuen Zuordnungen für Arbeitsplätze und entfernte KT in das Infomodell übernehmen
                            foreach (CAPIJsonKoCoKTE2AP kte2ap in kte2aps)
                            {
                                if (!(infomodell.KTE2AP.Where(a => a.ID_L == kte2ap.ID_L).Where(a => a.ID_R == kte2ap.ID_R).Any()))
                                {
                                    // Neuen Eintrag einfügen
                                    infomodell.KTE2AP.Add(kte2ap);
                                }
                            }

                            // This is set before the model is stored, so it also appears when
                            // storing fails or a later lookup throws. Only a null errormessage
                            // shows success.
                            message += "Die Zuordnungen der Kartenterminals zu den Arbeitsplätzen wurden aktualisiert.<br/>";

                            // Zuordnungen der Mandanten zu den lokalen und entfernten KT bilden
                            List<CAPIJsonKoCoKT2M> kt2ms = workplaces.SelectMany(a => a.lokalkts.Concat(a.entferntkts).Select(b => new CAPIJsonKoCoKT2M()
                                { ID_L = a.mandantid, ID_R = kts.Where(c => c.HOSTNAME == b).Select(c => c.CTID).First() }
                            )).ToList();

                            // Alle Zuordnungen für Mandanten und KT entfernen
                            infomodell.KT2M = new List<CAPIJsonKoCoKT2M>();
                            
                            // Alle neuen Zuordnungen für Mandanten und KT in das Infomodell übernehmen
                            foreach (CAPIJsonKoCoKT2M kt2m in kt2ms)
                            {
                                // A terminal that is both local and remote for the same client
                                // gives two equal pairs, and only one is kept. For example, client
                                // M with lokalkts [A] and entferntkts [A] gives one KT2M entry (M,
                                // id of A).
                                if (!(infomodell.KT2M.Where(a => a.ID_R == kt2m.ID_R).Where(a => a.ID_L == kt2m.ID_L).Any()))
                                {
                                    // Neuen Eintrag einfügen
                                    infomodell.KT2M.Add(kt2m);
                                }
                            }

                            // Zuordnungen der Mandanten und Arbeitsplätze zu den RPIN-KT bilden
                            List<CAPIJsonKoCoRPINKT> rpinkts = workplaces.SelectMany(a => a.rpinkts.Select(b => new CAPIJsonKoCoRPINKT()
                            {
                                ID_M = a.mandantid,
                                ID_AP = a.workplaceid,
                                ID_KT = kts.Where(c => c.HOSTNAME == b).Select(c => c.CTID).First()
                            }
                            )).ToList();
                            // Alle Zuordnungen für Mandanten, Arbeitsplätze und RPIN-KT entfernen
                            infomodell.RPINKTS = new List<CAPIJsonKoCoRPINKT>();

                            // Alle neuen Zuordnungen für Mandanten, Arbeitsplätze und KT in das Infomodell übernehmen
                            foreach (CAPIJsonKoCoRPINKT rpinkt in rpinkts)
                            {
                                // An entry is dropped only when client, workplace and terminal all
                                // match an existing one.
                                if (!(infomodell.RPINKTS.Where(a => a.ID_M == rpinkt.ID_M).Where(a => a.ID_AP == rpinkt.ID_AP).Where(a => a.ID_KT == rpinkt.ID_KT).Any()))
                                {
                                    // Neuen Eintrag einfügen
                                    infomodell.RPINKTS.Add(rpinkt);
                                }
                            }
                            message += "Die Zuordnungen der Kartenterminals zu den Mandanten wurden aktualisiert.<br/>";

                            // Infomodell auf dem Konnektor speichern
                            bool erg = await capi.StoreInfoModel(infomodell);

                            if (!erg)
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Erstellung Infomodell): " + capi.GetReasonPhrase(true);
                            }
                        }
                        else
                        {
                            errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Abrufen Kartenterminalliste): " + capi.GetReasonPhrase(true);
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Abrufen Infomodell): " + capi.GetReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.GetReasonPhrase(true);
                }
            }
            catch(Exception ex)
            {
                // This also covers hostnames with no matching terminal, because First() throws for
                // them.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }
            return (message, errormessage);
        }

		// Hilfsfunktion zum Prüfen, wie ein KT einem Arbeitsplatz eines Mandanten im Infomodell des Konnektors zugeordnet ist
        // Parameter: Infomodellobjekt, KT-Id (kann null sein), MN-Id und AP-Id
        // Rückgabe: KT lokal mit Aufrufkontext zugeordnet, KT entfernt zugeordnet, KT als Remote-PIN-KT zugeordnet als Tuple
        private (bool mnap, bool ktapmn, bool apauf) ArbeitsplatzIsInInfoModell(CAPIInfomodell infomodell, string kt, string mn, string ap)
        {
			// With a null model or a null terminal id, all three results stay false.
			bool mnapexist = false;
            bool ktapmnexist = false;
            bool apaufexist = false;
			string apid = null;
            if ((infomodell != null) && (kt != null))
            {
				// Prüfen, ob Mandant, Arbeitsplatz mit lokalem KT und Aufrufkontext vorhanden sind
                mnapexist = infomodell.mandanten.Where(a => a.mandantId == mn).Where(a => a.assignedCardTerminalInternalIds.Contains(kt)).Any()
                    && infomodell.arbeitsplaetze.Where(a => a.arbeitsplatzId == ap).Where(a => a.localCardTerminalInternalIds.Contains(kt)).Any()
                    && infomodell.aufrufkontexte.Where(a => a.mandantId == mn).Where(a => a.arbeitsplatzId == ap).Count() > 0;

				// Prüfen, ob Mandant und Arbeitsplatz mit entferntem KT vorhanden sind
                ktapmnexist = infomodell.mandanten.Where(a => a.mandantId == mn).Where(a => a.assignedCardTerminalInternalIds.Contains(kt)).Any()
                    && infomodell.arbeitsplaetze.Where(a => a.arbeitsplatzId == ap).Where(a => a.remoteCardTerminalInternalIds.Contains(kt)).Any();

				// Interne Id des Arbeitsplatzes ermitteln
                apid = infomodell.arbeitsplaetze.Where(a => a.arbeitsplatzId == ap).Select(a => a.internalId).FirstOrDefault();

				// Prüfen, ob der KT dem Arbeitsplatz im Mandanten als Remote-PIN-KT zugeordnet ist
                apaufexist = infomodell.mandanten.Where(a => a.mandantId == mn).Where(a => a.remotePinCardTerminals.Any(b => b.arbeitsplatzInternalId == apid && b.cardTerminalInternalId == kt)).Any();
			}
			// mnap needs three things: the client lists the terminal, the workplace lists it as
			// local, and a call context exists for the client and workplace. ktapmn needs the
			// terminal as remote and no call context. apauf matches by the workplace's internal
			// id, not its workplace id.
			return (mnapexist, ktapmnexist, apauf: apaufexist);
        }

        // Hilfsfunktion zur Ermittlung der lokalen und entfernten KT eines Arbeitsplatzes im Infomodell des Konnektors
        // Parameter: Infomodellobjekt, MN-Id und AP-Id
        // Rückgabe: Liste der lokalen, der entfernten und der PIN-KT als Tuple
        private (List<string> localKT, List<string> remoteKT, List<string> mandantKT) ArbeitsplatzKartenterminals(CAPIInfomodell infomodell, string mn, string ap)
        {
            // These lists start empty, so a null model or an unknown workplace returns empty
            // lists, never null.
            List<string> allmnkt = new();
            List<string> alllkt = new();
            List<string> allrkt = new();
            if (infomodell != null)
            {
                // First() throws if the client id is not in the model, while an unknown workplace
                // only leaves the lists empty.
                CAPIMandant mandant = infomodell.mandanten.Where(m => m.mandantId == mn).First();
                CAPIArbeitsplatz arbeitsplatz = infomodell.arbeitsplaetze.Where(a => a.arbeitsplatzId == ap).FirstOrDefault();
                if (arbeitsplatz != null)
                {
                    // Local and remote hostnames are limited to terminals also assigned to the
                    // client, with duplicates removed and the names sorted.
                    alllkt = infomodell.kartenTerminals.Where(k => mandant.assignedCardTerminalInternalIds.Contains(k.internalId)).Where(k => arbeitsplatz.localCardTerminalInternalIds.Contains(k.internalId)).Select(k => k.hostname).Distinct().OrderBy(k => k).ToList();
                    allrkt = infomodell.kartenTerminals.Where(k => mandant.assignedCardTerminalInternalIds.Contains(k.internalId)).Where(k => arbeitsplatz.remoteCardTerminalInternalIds.Contains(k.internalId)).Select(k => k.hostname).Distinct().OrderBy(k => k).ToList();

                    // Remote-PIN terminals come from the client's entries for this workplace's
                    // internal id. They are not filtered by the client's assigned terminals.
                    List<string> ktsRPinids = mandant.remotePinCardTerminals.Where(rkt => rkt.arbeitsplatzInternalId == arbeitsplatz.internalId).Select(rkt => rkt.cardTerminalInternalId).ToList();

                    if (ktsRPinids.Any())
                    {
                        allmnkt = infomodell.kartenTerminals.Where(k => ktsRPinids.Contains(k.internalId)).Select(k => k.hostname).Distinct().OrderBy(k => k).ToList();
                    }
                }
            }
            return (localKT: alllkt, remoteKT: allrkt, mandantKT: allmnkt);
        }
    }
}
