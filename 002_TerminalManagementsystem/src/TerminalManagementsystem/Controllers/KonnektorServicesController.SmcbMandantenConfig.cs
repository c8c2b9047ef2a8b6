/*
 * Sets which Mandanten an SMC-B card, identified by its ICCSN, belongs to on a Konnektor, and
 * pairs a card terminal with a Konnektor. SMCBKonfigurationSubmit loads the Konnektor and its
 * product info from the database and picks one of three vendor routines by ProductVendorID. Each
 * routine logs in with the Konnektor's stored credentials, reads the vendor's info model, edits it
 * in memory and writes the changes back. Every routine returns a (message, errormessage) pair that
 * the action passes to the caller as JSON. getWireguardOrProxyIp chooses the address a Konnektor
 * should use to reach a terminal, and PairingWithSecunetKonnektor uses it when the terminal must
 * first be added to the Konnektor.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        #region Mandantenkonfiguration

        /// <summary>
        /// Makes the card's membership match mnds across every Mandant in the info model: listed
        /// Mandanten that lack the ICCSN get it, and unlisted ones that hold it lose it. Each
        /// changed Mandant is written on its own through MandantAktualisieren. For example, with
        /// mnds = [A], where A lacks the card and B holds it, the routine adds the card to A and
        /// removes it from B, sending two updates. If an update fails, the loop stops, earlier
        /// updates stay applied on the Konnektor, and their text is returned together with the
        /// error.
        /// </summary>
        private async Task<(string message, string errormessage)> SetSMCBMandantenToSecunetKonnektor(
                BRIRENEX.Konnektor.Models.Konnektor con, string iccsn, List<string> mnds)
        {
            var message = (string)null;
            var errormessage = (string)null;

            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            // The client timeout comes from apiTimeout here, while the pairing routine below uses
            // a fixed value.
            capi.CreateClient(await apiTimeout());
            var success = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
            if (success)
            {
                bool updatenecessary;
                success = await capi.InfomodellLesen();
                if (success)
                {
                    APISecunetConnector.APIModel.CAPIInfomodell infomodell = capi.GetInfomodell();
                    if (infomodell != null)
                    {
                        foreach (APISecunetConnector.APIModel.CAPIMandant mnd in infomodell.mandanten)
                        {
                            // Reset for each Mandant, so one Mandant's change never triggers a
                            // write for another.
                            updatenecessary = false;
                            string internalmessage = "";
                            if (mnds.Contains(mnd.mandantId))
                            {
                                // Adds the card only if no managed entry with this ICCSN exists,
                                // so running the same mnds again changes nothing.
                                if (mnd.managedSmbs.Where(m => m.iccsn == iccsn).Count() == 0)
                                {
                                    mnd.managedSmbs.Add(new APISecunetConnector.APIModel.CAPIManagedSmbMgmt()
                                    {
                                        iccsn = iccsn
                                    });
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Dem Mandanten \"{mnd.mandantId}\" wurde die SMC-B mit der ICCSN={iccsn} zugeordnet.<br/>";
                                }
                            }
                            else
                            {
                                // RemoveAll on the next line drops every entry with this ICCSN, so
                                // duplicate entries are cleared too.
                                if (mnd.managedSmbs.Where(m => m.iccsn == iccsn).Count() > 0)
                                {
                                    mnd.managedSmbs.RemoveAll(m => m.iccsn == iccsn);
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Die Zuordnung der SMC-B mit der ICCSN={iccsn} zum Mandanten \"{mnd.mandantId}\" wurde aufgehoben.<br/>";
                                }
                            }

                            if (updatenecessary)
                            {
                                // The update is addressed by internalId, while mnds is matched
                                // against mandantId.
                                success = await capi.MandantAktualisieren(mnd.internalId, mnd);
                                if (success)
                                {
                                    // Appending to a null string in C# yields the appended text,
                                    // so the first success replaces the initial null.
                                    message += internalmessage;
                                }
                                else
                                {
                                    errormessage =
                                        $"Konnektor \"{con.Bezeichnung}\": {capi.GetReasonPhrase(true)}, Fehler beim Aktualisieren des Mandenten \"{mnd.mandantId}\".";
                                    // Mandanten after the failing one are not processed at all.
                                    // Because message keeps the text of earlier successful
                                    // updates, the caller may get both fields set.
                                    break;
                                }
                            }
                        }

                        // True only when no Mandant needed a change and no error occurred, so the
                        // caller still gets feedback.
                        if (errormessage == null && message == null)
                        {
                            message = "Zur SMC-B mit der ICCSN=" + iccsn + " wurden keine Änderungen durchgeführt.";
                        }
                    }
                }
                else
                {
                    errormessage =
                        $"Konnektor \"{con.Bezeichnung}\": {capi.GetReasonPhrase(true)}, Fehler beim Lesen des Infomodells.";
                }
            }
            else
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
            }

            return (message, errormessage);
        }
        /// <summary>
        /// Here the card must appear in the info model's top-level managedSmbs list, and Mandanten
        /// refer to it by ICCSN in managedSmbIccns. Every change is collected in the one model
        /// object and saved with a single StoreInfoModel call, so the messages are reported all
        /// together or not at all. When the card is unlinked from all Mandanten, it stays in
        /// managedSmbs.
        /// </summary>
        private async Task<(string message, string errormessage)> SetSMCBMandantenToRiseKonnektor(
            BRIRENEX.Konnektor.Models.Konnektor con, string iccsn, List<string> mnds)
        {
            var message = (string) null;
            var errormessage = (string) null;

            var capi = new RiseConnector.CAPIControllers.CAPIBibliothekRise(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            var success = await capi.Login(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.AskForInfoModel();
                if (success)
                {
                    RiseConnector.APIModel.CAPIJsonRiseInfomodell? infomodell = capi.getInfoModel();
                    if (infomodell != null)
                    {
                        var updatenecessary = false;
                        var internalmessage = "";
                        // The card is registered in managedSmbs whenever it is missing, even if
                        // mnds is empty. That alone makes updatenecessary true and causes a store.
                        if (!infomodell.managedSmbs
                                .Where(s => s.iccsn == iccsn)
                                .Any())
                        {
                            infomodell.managedSmbs.Add(new RiseConnector.APIModel.CAPIJsonRiseManagedSMCB()
                            {
                                iccsn = iccsn,
                                isHsm = false
                            });
                            updatenecessary = true;
                            internalmessage = internalmessage + "Die SMC-B mit der ICCSN="+iccsn + " wurde dem infomodell zugeordnet.<br/>";
                        }
                        // Same add and remove rule as the per-Mandant routine above, but only the
                        // in-memory model changes here.
                        foreach (RiseConnector.APIModel.CAPIJsonRiseMandant mnd in infomodell.mandants)
                        {
                            if (mnds.Contains(mnd.mandantId))
                            {
                                if (!mnd.managedSmbIccns.Contains(iccsn))
                                {
                                    mnd.managedSmbIccns.Add(iccsn);
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Die SMC-B mit der ICCSN={iccsn} wurde dem Mandanten \"{mnd.mandantId}\" zugeordnet.<br/>";
                                }
                            }
                            else
                            {
                                if (mnd.managedSmbIccns.Contains(iccsn))
                                {
                                    mnd.managedSmbIccns.Remove(iccsn);
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Die Zuordnung der SMC-B mit der ICCSN={iccsn} zum Mandanten \"{mnd.mandantId}\" wurde aufgehoben.<br/>";
                                }
                            }
                        }

                        if (updatenecessary && errormessage == null)
                        {
                            // The whole edited model is sent back. A failure leaves message null
                            // and reports only the store error.
                            success = await capi.StoreInfoModel(infomodell);
                            if (success)
                            {
                                // message is still null here, so it becomes exactly the collected
                                // text.
                                message += internalmessage;
                            }
                            else
                            {
                                errormessage = $"Konnektor \"{con.Bezeichnung}\": {capi.getReasonPhrase(true)}, Fehler beim Aktualisieren des Infomodells.";
                            }
                        }

                        if (errormessage == null && message == null)
                        {
                            message = "Zur SMC-B mit der ICCSN=" + iccsn + " wurden keine Änderungen durchgeführt.";
                        }
                    }
                }
                else
                {
                    errormessage =
                        $"Konnektor \"{con.Bezeichnung}\": {capi.getReasonPhrase(true)}, Fehler beim Lesen des Infomodells.";
                }
            }
            else
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.getReasonPhrase(true);
            }

            return (message, errormessage);
        }
        /// <summary>
        /// This info model keeps cards in SMBEN (ID, ICCSN), Mandanten in MANDANTEN, and links in
        /// SMB2M, where ID_L is the Mandant ID and ID_R is the card ID. Links point at the card's
        /// ID, not its ICCSN, so renaming the card to bezeichnung must rewrite both SMBEN and
        /// SMB2M. The routine first applies an optional rename, then links or unlinks each Mandant,
        /// and finally stores the model once. A name clash when creating a new card ends processing
        /// and nothing is stored.
        /// </summary>
        private async Task<(string message, string errormessage)> SetSMCBMandantenToKoCoKonnektor(
            BRIRENEX.Konnektor.Models.Konnektor con, string iccsn, string? bezeichnung, List<string> mnds)
        {
            var message = (string)null;
            var errormessage = (string)null;

            var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(con.IPAddress);
            capi.CreateClient(await apiTimeout());
            var success = await capi.Login(con.Benutzer, con.Passwort);
            if (success)
            {
                success = await capi.AskForInfoModel();
                if (success)
                {
                    KoCoConnector.APIModel.CAPIJsonKoCoInfomodell? infomodell = capi.GetInfoModel();
                    if (infomodell != null)
                    {
                        var updatenecessary = false;
                        var internalmessage = "";
                        // The current ID of the first SMBEN entry with this ICCSN, or null when
                        // the card is not in the model yet.
                        var smcbid = infomodell.SMBEN
                            .Where(s => s.ICCSN == iccsn)
                            .Select(s => s.ID)
                            .FirstOrDefault();
                        // A rename happens only when the card exists, a name is given, and that
                        // name differs from the current ID. For example, with ID "SMCB" and
                        // bezeichnung "Praxis1", the SMBEN entry and every SMB2M row with ID_R
                        // "SMCB" change to "Praxis1".
                        if (smcbid != null && bezeichnung != null && bezeichnung != smcbid)
                        {
                            // Another card that already uses the wanted ID. If one is found, the
                            // rename is skipped and only informational messages are added.
                            var smcbkoco = infomodell.SMBEN
                                .Where(i => i.ID == bezeichnung)
                                .Where(i => i.ICCSN != iccsn)
                                .FirstOrDefault();
                            if (smcbkoco != null)
                            {
                                internalmessage +=
                                    $"Die ID={smcbkoco.ID} existiert schon für die SMC-B mit der ICCSN={smcbkoco.ICCSN} und wird daher nicht übernommen.<br/>";
                            }
                            // ToList takes a snapshot of the matching entries before their IDs are
                            // changed inside the loop.
                            foreach (KoCoConnector.APIModel.CAPIJsonKoCoSMBEN smben in infomodell.SMBEN
                                .Where(i => i.ICCSN == iccsn)
                                .ToList())
                            {
                                if (smcbkoco == null)
                                {
                                    smben.ID = bezeichnung;
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Die SMC-B mit der ICCSN={iccsn} wurde mit der ID={bezeichnung} aktualisiert.<br/>";
                                }
                                else
                                {
                                    internalmessage +=
                                        $"Die SMC-B mit der ICCSN={iccsn} hat ID={smben.ID}.<br/>";
                                }
                            }
                            // Rewrites the links that use the old ID so the card keeps its Mandant
                            // links under the new ID.
                            foreach (KoCoConnector.APIModel.CAPIJsonKoCoSMB2M smb2m in infomodell.SMB2M
                                .Where(i => i.ID_R == smcbid)
                                .ToList())
                            {
                                if (smcbkoco == null)
                                {
                                    smb2m.ID_R = bezeichnung;
                                    updatenecessary = true;
                                    internalmessage +=
                                        $"Die SMC-B mit der ICCSN={iccsn} und der ID={bezeichnung} wurde mit der Zuordnung zum Mandanten \"{smb2m.ID_L}\" aktualisiert.<br/>";
                                }
                            }
                            // From here on, smcbid is the ID the card has in the model: the new
                            // name if the rename was applied, otherwise the old ID.
                            smcbid = smcbkoco == null ? bezeichnung : smcbid;
                        }
                        if (errormessage == null)
                        {
                            foreach (KoCoConnector.APIModel.CAPIJsonKoCoMANDANTEN mnd in infomodell.MANDANTEN)
                            {
                                if (mnds.Contains(mnd.ID))
                                {
                                    // The card is not in the model, so it is created under
                                    // bezeichnung, or "SMCB" if no name was given, and linked to
                                    // this Mandant. After that smcbid is set, so later listed
                                    // Mandanten only get a link through the branch below.
                                    if (smcbid == null)
                                    {
                                        smcbid = bezeichnung ?? "SMCB";
                                        var smcbfound = infomodell.SMBEN
                                            .Where(i => i.ID == smcbid)
                                            .FirstOrDefault();
                                        if(smcbfound != null)
                                        {
                                            errormessage +=
                                                $"Die Bezeichnung \"{smcbfound.ID}\" existiert schon für die SMC-B mit der ICCSN={smcbfound.ICCSN}.<br/>";
                                            break;
                                        }
                                        infomodell.SMBEN.Add(new KoCoConnector.APIModel.CAPIJsonKoCoSMBEN()
                                        {
                                            ID = smcbid,
                                            ICCSN = iccsn
                                        });
                                        infomodell.SMB2M.Add(new KoCoConnector.APIModel.CAPIJsonKoCoSMB2M()
                                        {
                                            ID_L = mnd.ID,
                                            ID_R = smcbid
                                        });
                                        updatenecessary = true;
                                        internalmessage +=
                                            $"Die SMC-B mit der ICCSN={iccsn} wurde dem Infomodell mit der ID={smcbid} hinzugefügt und dem Mandanten \"{mnd.ID}\" zugeordnet.<br/>";
                                    }
                                    else if (!infomodell.SMB2M
                                        .Where(i => i.ID_L == mnd.ID)
                                        .Where(i => i.ID_R == smcbid)
                                        .Any())
                                    {
                                        // Adds a link only if this Mandant has none to the card's
                                        // ID yet, which keeps SMB2M free of duplicate pairs.
                                        infomodell.SMB2M.Add(new KoCoConnector.APIModel.CAPIJsonKoCoSMB2M()
                                        {
                                            ID_L = mnd.ID,
                                            ID_R = smcbid
                                        });
                                        updatenecessary = true;
                                        internalmessage +=
                                            $"Die SMC-B mit der ICCSN={iccsn} und der ID={bezeichnung} wurde dem Mandanten \"{mnd.ID}\" zugeordnet.<br/>";
                                    }
                                }
                                else
                                {
                                    // Unlinking removes this Mandant's SMB2M entry. Once no link
                                    // points at the ID any more and no listed Mandant is in the
                                    // model, the card is also removed from
                                    // SMBEN, matched by ID or by ICCSN.
                                    if (smcbid != null)
                                    {
                                        // RemoveAll returns the number of rows removed, so a
                                        // Mandant that was not linked produces no change and no
                                        // message.
                                        if (infomodell.SMB2M.RemoveAll(i => i.ID_L == mnd.ID && i.ID_R == smcbid) > 0)
                                        {
                                            updatenecessary = true;
                                            internalmessage +=
                                                $"Die Zuordnung der SMC-B mit der ICCSN={iccsn} und der ID={smcbid} zum Mandanten \"{mnd.ID}\" wurde aufgehoben.<br/>";
                                        }
                                        if (!infomodell.SMB2M.Where(i => i.ID_R == smcbid).Any() && !infomodell.MANDANTEN.Any(m => mnds.Contains(m.ID))) {
                                            // Example: mnds is empty and SMB2M holds only (M1,
                                            // SMCB). Processing M1 removes that row, no link
                                            // points at SMCB any more, and the SMBEN entries with
                                            // ID SMCB or this ICCSN are dropped. For later
                                            // Mandanten, RemoveAll returns 0.
                                            if (infomodell.SMBEN.RemoveAll(i => i.ID == smcbid || i.ICCSN == iccsn) > 0)
                                            {
                                                updatenecessary = true;
                                                internalmessage +=
                                                    $"Die SMC-B mit der ICCSN={iccsn} und der ID={smcbid} wurde aus dem Infomodell entfernt.<br/>";
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stores only when something changed and no error was raised, so a name
                        // clash leaves the Konnektor untouched.
                        if (updatenecessary && errormessage == null)
                        {
                            success = await capi.StoreInfoModel(infomodell);
                            if (success)
                            {
                                message += internalmessage;
                            }
                            else
                            {
                                errormessage = $"Konnektor \"{con.Bezeichnung}\": {capi.GetReasonPhrase(true)}, Fehler beim Aktualisieren des Infomodells.";
                            }
                        }

                        if (errormessage == null && message == null)
                        {
                            message = "Zur SMC-B mit der ICCSN=" + iccsn + " wurden keine Änderungen durchgeführt.";
                        }
                    }
                }
                else
                {
                    errormessage =
                        $"Konnektor \"{con.Bezeichnung}\": {capi.GetReasonPhrase(true)}, Fehler beim Lesen des Infomodells.";
                }
            }
            else
            {
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
            }

            return (message, errormessage);
        }

        /// <summary>
        /// JSON endpoint that configures one card on one Konnektor. konid and iccsn are required,
        /// and the vendor routine is chosen from the Konnektor's product info. The vendor IDs from
        /// getProviderIdSecunet and getProviderIdeHex share one routine, and bezeichnung is passed
        /// on only to the routine selected by getProviderIdKoCo. A vendor ID that matches none of
        /// these leaves both fields null in the response.
        /// </summary>
        public async Task<JsonResult> SMCBKonfigurationSubmit(int? konid, string iccsn, List<string> mnds, string bezeichnung)
        {
            var message = (string)null;
            var errormessage = (string)null;
            if (konid != null && iccsn != null)
            {
                BRIRENEX.Konnektor.Models.Konnektor? konnektor = await _context.Konnektor.Where(k => k.KonnektorId == konid).FirstOrDefaultAsync();
                if(konnektor != null)
                {
                    // Product info is looked up by KonnektorId, and only the first matching row is
                    // used to decide the vendor.
                    KonnektorProduktInfo? produktinfo = await _context.KonnektorProduktInfo
                        .Where(k => k.KonnektorId == konnektor.KonnektorId)
                        .FirstOrDefaultAsync();
                    if(produktinfo != null)
                    {
                        if(produktinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet()
                            || produktinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                        {
                            (message, errormessage) = await SetSMCBMandantenToSecunetKonnektor(konnektor, iccsn, mnds);
                        }
                        else if (produktinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                        {
                            (message, errormessage) = await SetSMCBMandantenToRiseKonnektor(konnektor, iccsn, mnds);
                        }
                        else if (produktinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                        {
                            (message, errormessage) = await SetSMCBMandantenToKoCoKonnektor(konnektor, iccsn, bezeichnung, mnds);
                        }
                    }
                    else
                    {
                        errormessage = "Keine Produktinformation zum Konnektor " + konnektor.Bezeichnung + " gefunden!";
                    }
                }
                else
                {
                    errormessage = "Der Konnektor wurde nicht gefunden!";
                }
            }
            else
            {
                errormessage = "Der Konnektor oder die ICCSN wurden nicht angegeben!";
            }

            // The anonymous object is serialized with the property names message and errormessage,
            // where either one or both may be null.
            return Json(new {message = message, errormessage = errormessage});
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// Returns the address a Konnektor should use to reach the terminal, starting from
        /// kt.IpAdresse. A proxy entry for the same MAC address takes priority over the
        /// manufacturer-specific WireGuard checks. Any case that finds no usable address keeps the
        /// default.
        /// </summary>
        private async Task<string> getWireguardOrProxyIp(Boarding kt)
        {
            string wIp = kt.IpAdresse;
            // Checks whether any proxy terminal entry has a Boarding with the same MacAdresse as
            // this terminal.
            bool hasProxy = await _context.ProxyKartenterminal
                .Include(p => p.Boarding)
                .Where(k => k.Boarding.MacAdresse == kt.MacAdresse)
                .AnyAsync();
            if (hasProxy == true)
            {
                // The proxy's public address is read from the stored parameter
                // "ProxyOwnPublicIpAddress". If that parameter is missing, the terminal's own IP
                // is kept.
                string? defaultAddress = await Parameters.GetParameter(_context, "ProxyOwnPublicIpAddress");
                if (defaultAddress != null)
                {
                    wIp = defaultAddress;
                }

            }
            else if (kt.Hersteller == MACAddress.getProviderCherry())
            {
                // The WireGuard client IP is used only when the tunnel status is "up". Otherwise
                // the plain terminal IP stays in place.
                var wg = await CherryKTAttributes.GetWireguardInfo(kt.IpAdresse, kt.Benutzer, kt.Passwort);
                if (wg != null && wg.status == "up") {
                    wIp = wg.clientIp;
                }
            }
            else if (kt.Hersteller == MACAddress.getProviderWorldline())
            {
                // Only wireguardactive and configuration are used from this result. The address is
                // parsed from the configuration, and a null parse result keeps the previous value.
                var (status, configuration, wireguardactive) = 
                    await OrgaKTAttributes.GetWireguard(kt.IpAdresse, kt.Benutzer, kt.Passwort);
                if (wireguardactive == true && configuration != null) {
                    var addr = WireguardParameter.getWireguardIpAddress(configuration);
                    wIp = addr ?? wIp;
                }
            }
            return wIp;
        }

        #endregion

        #region PairingMethods

        /// <summary>
        /// Pairs a terminal with the Konnektor in several steps. It logs in, reads the terminal
        /// list and finds the terminal by either MAC address, adding it under the address from
        /// getWireguardOrProxyIp if it is missing. It then moves the terminal into a pairable state
        /// according to its correlation value. Finally it pairs in two calls: without a token, then
        /// with the confirmation token. Any exception is caught and returned as errormessage with
        /// the Konnektor name.
        /// </summary>
        private async Task<(string message, string errormessage)> PairingWithSecunetKonnektor(
            BRIRENEX.Konnektor.Models.Konnektor con, Boarding kt, bool remote)
        {
            var message = (string) null;
            var errormessage = (string) null;
            var success = false;
            
            var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(con.IPAddress);
            try
            {
                capi.CreateClient(60000);
                success = await capi.BenutzerAnmelden(con.Benutzer, con.Passwort);
                if (success)
                {
                    success = await capi.KartenterminalLesen();
                    if (success)
                    {
                        // The MAC comparison ignores case and accepts either the terminal's
                        // MacAdresse or its NetworkMacAdresse.
                        var ktfound = capi
                            .GetKartenterminals()
                            .Where(k => k.macAddress.ToLower() == kt.MacAdresse.ToLower() || k.macAddress.ToLower() == kt.NetworkMacAdresse.ToLower())
                            .FirstOrDefault();
                        if (ktfound == null)
                        {
                            // The terminal is added under the proxy or WireGuard address where one
                            // applies, not necessarily its own LAN IP.
                            success = await capi.KartenterminalHinzufuegen(await getWireguardOrProxyIp(kt));
                            if (success)
                            {
                                success = await capi.KartenterminalLesen();
                                if (success)
                                {
                                    // After adding, the terminal is looked up again by
                                    // NetworkMacAdresse only.
                                    ktfound = capi
                                        .GetKartenterminals()
                                        .Where(k => k.macAddress.ToLower() == kt.NetworkMacAdresse.ToLower())
                                        .FirstOrDefault();
                                    if (ktfound == null)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": Das Kartenterminal ist nicht im Konnektor vorhanden!";
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " +
                                                   capi.GetReasonPhrase(true);
                                }
                            }
                            else
                            {
                                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                            }
                        }
                        
                        // If the terminal is still not listed after being added, an error is
                        // returned.
                        if (ktfound != null)
                        {
                            var correlation = ktfound.correlation;
                            var internalid = ktfound.internalId;
                            // correlation is read once and not refreshed. After a successful
                            // assignment of a "BEKANNT" terminal, the two branches below are
                            // skipped and pairing follows directly.
                            if (correlation == "BEKANNT")
                            {
                                success = await capi.KartenterminalZuweisen(internalid);
                                if (!success)
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            if (errormessage == null && correlation == "GEPAIRT")
                            {
                                // A terminal in state "GEPAIRT" first has its existing pairing
                                // removed, and only status 200 counts as success.
                                var statusCode = await capi.KartenterminalPairingEntfernen(internalid);
                                if (statusCode != 200)
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            else if (errormessage == null && correlation == "AKTIV")
                            {
                                // An "AKTIV" terminal must be deactivated before its pairing can
                                // be removed, and both calls must return 200.
                                var statusCode = await capi.KartenterminalDeaktivieren(internalid);
                                if (statusCode == 200)
                                {
                                    statusCode = await capi.KartenterminalPairingEntfernen(internalid);
                                    if (statusCode != 200)
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                    }
                                }
                                else
                                {
                                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                                }
                            }
                            if (errormessage == null)
                            {
                                // In remote mode the pairing request to the terminal runs on a
                                // separate task while WaitForPairing is awaited. Its result
                                // becomes errormessage, and pairing runs only if it is null.
                                if (remote)
                                {
                                    RemotePairing remotePairing = new RemotePairing(_context, 
                                        MACAddress.GetIdFromProvider(kt.Hersteller), kt.IpAdresse, kt.Passwort);
                                    var taskPairing = Task.Run(async () => { await remotePairing.PairingRequest(); });
                                    errormessage = await remotePairing.WaitForPairing();
                                }
                                if (errormessage == null)
                                {
                                    // The first call is sent without a token. A 300 response means
                                    // the Konnektor wants confirmation, and the token is then read
                                    // from the client for the second call. For example, 300
                                    // followed by 204 counts as paired and activated, while any
                                    // other status yields the client's reason phrase.
                                    var statusCode = await capi.KartenterminalPairen(null, internalid);
                                    if (statusCode == 300)
                                    {
                                        statusCode = await capi.KartenterminalPairen(
                                            capi.GetConfirmationToken(), internalid);
                                        if (statusCode == 204)
                                        {
                                            message = "Das Kartenterminal \"" + kt.SICCTName +
                                                      "\" wurde erfolgreich gepairt und aktiviert.";
                                        }
                                        else
                                        {
                                            errormessage = "Konnektor \"" + con.Bezeichnung + "\": " +
                                                           capi.GetReasonPhrase(true);
                                        }
                                    }
                                    else
                                    {
                                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " +
                                                       capi.GetReasonPhrase(true);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                    }
                }
                else
                {
                    errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + capi.GetReasonPhrase(true);
                }
            }
            catch(Exception ex)
            {
                // Exceptions from any step, such as network errors, end up here, so the method
                // returns a tuple instead of throwing.
                errormessage = "Konnektor \"" + con.Bezeichnung + "\": " + ex.Message;
            }

            return (message, errormessage);
        }

        #endregion
    }
}
