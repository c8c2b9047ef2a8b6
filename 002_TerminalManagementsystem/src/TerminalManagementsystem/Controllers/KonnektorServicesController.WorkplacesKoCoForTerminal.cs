/*
 * Reconciles a KoCo connector's info model with a list of workplace flags for one card terminal,
 * which is found by its MAC address. The async method logs in through the CAPIBibliothekKoCo
 * client and maps the MAC to the connector's terminal ID. It then reads the info model and edits
 * its terminal, workplace, mandant and Remote-PIN lists in memory. It writes the model back only
 * if something changed. Each edit appends an HTML line to the message, while login, read and store
 * failures and thrown exceptions go into the error text, and both are returned as a tuple.
 */
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices.JavaScript;
using System.Security.Cryptography;
using System.Text.Json;
using System.Web;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// The client calls run in a fixed order: CreateClient, Login, KartenterminalAbrufen,
        /// AskForInfoModel, then StoreInfoModel. The terminals and the model are read with the Get
        /// methods only after the matching fetch returned true.
        /// </summary>
        private async Task<(string message, string errormessage)> SetWorkplacesForKoCoKonnektor(BRIRENEX.Konnektor.Models.Konnektor con, string macaddress, List<GetWorkplaces> workplaces)
        {
            // Both strings stay null until something is appended. C# concatenation treats null as
            // empty, so the first += yields just the appended text. A null message later therefore
            // means no edit was made.
            string message = null;
            string errormessage = null;
            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(con.IPAddress, null);
            try
            {
                // The awaited apiTimeout() value is handed to CreateClient. The call sits inside
                // the try, so its failures also end up in the catch below.
                capi.CreateClient(await apiTimeout());

                // A failed login skips everything and sets its error text.
                if (await capi.Login(con.Benutzer, con.Passwort))
                {
                    // Stays null if the terminal list cannot be fetched or has no matching MAC,
                    // and a null value blocks every model edit below.
                    string internalid = null;

                    // Kartenterminals zum Konnektor abrufen
                    if (await capi.KartenterminalAbrufen())
                    {
                        List<CAPIJsonKoCoKARTENTERMINAL> kartenterminals = capi.GetKartenterminals();
                        // Lowering both sides makes the MAC match case-insensitive. With duplicate
                        // MACs, the first terminal's CTID wins. A null MAC on either side throws,
                        // and the catch turns that into error text.
                        internalid = kartenterminals.Where(k => k.MAC_ADRESS.ToLower() == macaddress.ToLower()).Select(k => k.CTID).FirstOrDefault();
                    }

                    // Infomodell zum Konnektor abrufen
                    if (await capi.AskForInfoModel() && internalid != null)
                    {
                        CAPIJsonKoCoInfomodell infomodel = capi.GetInfoModel();

                        // Zuordnungen zum Infomodell aus den Arbeitsplätzen zusammenstellen und vornehmen
                        if (!workplaces.Where(c => c.apisin == true || c.apisein == true || c.apisrpin == true).Any() && infomodel.KARTENTERMINALS.Where(c => c.ID == internalid).Any())
                        {
                            // Runs only when no workplace has any of the three flags while the
                            // terminal is still listed, so the terminal leaves the model's
                            // terminal list entirely.
                            infomodel.KARTENTERMINALS.RemoveAll(c => c.ID == internalid);
                            message += "Das Kartenterminal wurde aus dem Infomodell entfernt.<br/>";
                        }
                        else
                        if (workplaces.Where(c => c.apisin == true || c.apisein == true || c.apisrpin == true).Any() && !infomodel.KARTENTERMINALS.Where(c => c.ID == internalid).Any())
                        {
                            // The opposite case adds the terminal with the fixed slot list 1 to 4.
                            // When flags and presence already agree, neither branch changes
                            // anything.
                            infomodel.KARTENTERMINALS.Add(new CAPIJsonKoCoKARTENTERMINALS() { ID = internalid, PHYSICAL = true, SLOT_LIST = new List<int>() { 1, 2, 3, 4 } });
                            message += "Das Kartenterminal wurde dem Infomodell zugeordnet.<br/>";
                        }

                        // Arbeitsplatzabhängige Zuordnungen
                        foreach (GetWorkplaces workplace in workplaces)
                        {
                            // Lokales Kartenterminal
                            if (infomodel.KT2AP.Where(m => m.ID_L == workplace.workplaceid).Where(m => m.ID_R == internalid).Any())
                            {
                                // The check looks at every list entry with the same workplaceid,
                                // not only the current one. Duplicate IDs therefore act as one
                                // workplace, and any apisin true keeps the local link. Because the
                                // add below updates KT2AP right away, a second entry for the same
                                // ID finds the link and does not add it again.
                                if (!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin == true).Any())
                                {
                                    infomodel.KT2AP.RemoveAll(c => c.ID_L == workplace.workplaceid && c.ID_R == internalid);
                                    message += "Das Kartenterminal wurde aus der lokalen Zuordnung zum Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                }

                            }
                            else
                            if (workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisin == true).Any())
                            {
                                infomodel.KT2AP.Add(new CAPIJsonKoCoKT2AP() { ID_L = workplace.workplaceid, ID_R = internalid });
                                message += "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als lokal zugeordnet.<br/>";
                            }


                            // Entferntes Kartenterminal
                            if (infomodel.KTE2AP.Where(m => m.ID_L == workplace.workplaceid).Where(c => c.ID_R == internalid).Any())
                            {
                                // Same rule as the local link, driven by apisein and applied to
                                // the KTE2AP list.
                                if (!workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein == true).Any())
                                {
                                    infomodel.KTE2AP.RemoveAll(c => c.ID_L == workplace.workplaceid && c.ID_R == internalid);
                                    message += "Das entfernte Kartenterminal wurde aus dem Arbeitsplatz \"" + workplace.workplaceid + "\" entfernt.<br/>";
                                }
                            }
                            else
                            if (workplaces.Where(w => w.workplaceid == workplace.workplaceid).Where(w => w.apisein == true).Any())
                            {
                                infomodel.KTE2AP.Add(new CAPIJsonKoCoKTE2AP() { ID_L = workplace.workplaceid, ID_R = internalid });
                                message += "Das Kartenterminal wurde dem Arbeitsplatz \"" + workplace.workplaceid + "\" als entfernt zugeordnet.<br/>";
                            }
                        }

                        // Mandantenabhängige Zuordnungen
                        foreach (string mandantid in workplaces.Select(m => m.mandantid).Distinct().ToList())
                        {
                            // Workplaces are grouped by mandantid, and one flagged workplace in
                            // the group is enough to keep the terminal assigned to that mandant.
                            List<GetWorkplaces> arbeitsplaetze = workplaces.Where(m => m.mandantid == mandantid).ToList();
                            // Example: with A (M1, apisin true), B (M1, no flags) and C (M2, no
                            // flags), M1 keeps or gains a KT2M link and its Remote-PIN entries are
                            // checked per workplace. M2 loses every Remote-PIN entry and KT2M link
                            // for this terminal.
                            if (arbeitsplaetze.Where(c => c.apisin == true || c.apisein == true || c.apisrpin == true).Any())
                            {
                                if (!infomodel.KT2M.Where(m => m.ID_L == mandantid).Where(c => c.ID_R == internalid).Any())
                                {
                                    infomodel.KT2M.Add(new CAPIJsonKoCoKT2M() { ID_L = mandantid, ID_R = internalid });
                                    message += "Das Kartenterminal wurde dem Mandanten \"" + mandantid + "\" zugeordnet.<br/>";
                                }


                                // Entfernte Kartenterminals (Remote-PIN)
                                foreach (GetWorkplaces wpl in arbeitsplaetze)
                                {
                                    // Looks for the exact mandant, workplace and terminal triple,
                                    // so when apisrpin is false only this terminal's entry is
                                    // removed and entries for other terminals stay.
                                    CAPIJsonKoCoRPINKT rk = infomodel.RPINKTS
                                                                     .Where(r => r.ID_M == mandantid)
                                                                     .Where(r => r.ID_AP == wpl.workplaceid)
                                                                     .Where(r => r.ID_KT == internalid)
                                                                     .FirstOrDefault();
                                    if (rk != null)
                                    {
                                        if (wpl.apisrpin == false)
                                        {
                                            infomodel.RPINKTS.Remove(rk);
                                            message += "Das Remote-PIN Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                        }
                                    }
                                    else
                                    {
                                        if (wpl.apisrpin == true)
                                        {
                                            // Reached only when no entry for this terminal exists.
                                            // The first entry found for the same mandant and
                                            // workplace therefore points at another terminal. It
                                            // is removed before the new one is added, which moves
                                            // Remote-PIN for this workplace onto this terminal.
                                            CAPIJsonKoCoRPINKT rkc = infomodel.RPINKTS
                                                                              .Where(c => c.ID_M == mandantid)
                                                                              .Where(c => c.ID_AP == wpl.workplaceid)
                                                                              .FirstOrDefault();
                                            if (rkc != null)
                                            {
                                                infomodel.RPINKTS.Remove(rkc);
                                                message += $"Das Remote-PIN Kartenterminal \"{rkc.ID_KT}\" wurde aus der Zuordnung zum Mandanten \"{mandantid}\" und zum Arbeitsplatz \"{wpl.workplaceid}\" entfernt.<br/>";
                                            }

                                            infomodel.RPINKTS.Add(new CAPIJsonKoCoRPINKT() { ID_M = mandantid, ID_AP = wpl.workplaceid, ID_KT = internalid });
                                            message += $"Das Remote-PIN Kartenterminal wurde dem Mandanten \"{mandantid}\" und dem Arbeitsplatz \"{wpl.workplaceid}\" zugeordnet.<br/>";
                                        }
                                    }
                                    
                                }

                            }
                            else
                            {
                                // With no flagged workplace in the mandant, every Remote-PIN entry
                                // of this terminal for the mandant is removed, whatever its
                                // workplace, and then the KT2M link.
                                if (infomodel.RPINKTS.Where(r => r.ID_M == mandantid).Where(r => r.ID_KT == internalid).Any())
                                {
                                    infomodel.RPINKTS.RemoveAll(r => r.ID_M == mandantid && r.ID_KT == internalid);
                                    message += "Das Kartenterminal wurde aus der Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                }

                                // Abschließende Zuordnungen zum Mandanten
                                if (infomodel.KT2M.Where(r => r.ID_L == mandantid).Where(r => r.ID_R == internalid).Any())
                                {
                                    infomodel.KT2M.RemoveAll(r => r.ID_L == mandantid && r.ID_R == internalid);
                                    message += "Das Kartenterminal wurde aus der Remote-PIN Zuordnung zum Mandanten \"" + mandantid + "\" entfernt.<br/>";
                                }
                            }
                        }

                        // The model is stored only when at least one message line was written, so
                        // an unchanged model is never sent back. A failed store keeps the message
                        // lines, and the caller gets both the change list and the store error.
                        if (message == null) { message = "Es wurde keine Änderung der Arbeitsplatzzuweisung durchgeführt!"; }
                        else
                        {
                            if (!await capi.StoreInfoModel(infomodel))
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Erstellung Infomodell): " + capi.GetReasonPhrase(true);
                            }
                        }

                    }
                    else
                    {
                        // Reached both when the model cannot be read and when no terminal matched
                        // the MAC, because the condition above combines the two. Using += on the
                        // still-null errormessage gives just this text.
                        errormessage += "Das Infomodell konnte nicht ausgelesen werden.";
                    }

                }
                else
                {
                    // The login failure text carries the connector's name and the reason phrase
                    // the client reports.
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\" (Anmeldung): " + capi.GetReasonPhrase(true);
                }

            }
            catch (Exception exp)
            {
                // Any exception replaces errormessage, whether it comes from client creation, the
                // MAC lookup or storing. Message keeps any lines built before the throw, though
                // those changes may not have reached the connector.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + exp.Message;
            }

            // After a login failure, or an exception before any edit, message is null. When every
            // step succeeds, errormessage is null.
            return (message, errormessage);
        }

    }

}
