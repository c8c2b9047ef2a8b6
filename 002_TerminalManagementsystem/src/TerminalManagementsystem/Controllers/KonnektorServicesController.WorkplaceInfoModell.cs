/*
 * Checks how a card terminal, mandant and workplace are linked in two kinds of info model. In the
 * Rise model, mandant and workplace objects carry id lists. In the KoCo model, flat link tables
 * pair ids. For each model, one overload returns three flags (local, remote and remote-PIN link
 * for one terminal). The other returns the distinct, sorted host names of every terminal in each
 * of those three link kinds for a workplace. A null model yields false flags and empty lists.
 */
using Azure.Core;
using KoCoConnector.APIModel;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using PdfSharp.Charting;
using RiseConnector.APIModel;
using System.Collections.Concurrent;
using System.Data;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using TerminalManagementsystem.Services;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        #region Arbeitsplatz
        /// <summary>
        /// The first mandant and workplace matching the ids are used. If either is not found, all
        /// three flags stay false.
        /// </summary>
        private (bool inml, bool inri, bool inrp) ArbeitsplatzIsInInfoModell(CAPIJsonRiseInfomodell infomodell, string kt, string mn, string ap)
        {
            bool inml = false;
            bool inri = false;
            bool inrp = false;

            if (infomodell != null)
            {
                CAPIJsonRiseMandant? mandant = infomodell.mandants.Where(m => m.mandantId == mn)?.FirstOrDefault();

                CAPIJsonRiseWorkplace? arbeitsplatz = infomodell.workplaces.Where(m => m.workplaceId == ap)?.FirstOrDefault();

                if (mandant != null && arbeitsplatz != null)
                {
                    // Local needs three facts together. Example: kt "T1", mn "M1", ap "A1": M1
                    // lists T1 and A1, and A1's local list holds T1, so true. If A1 has T1 only in
                    // its remote list, this is false and inri is true.
                    inml = mandant.cardTerminalIds.Contains(kt) && mandant.workplaceIds.Contains(ap) && arbeitsplatz.localCardTerminalIds.Contains(kt);
                    // The remote flag checks only the workplace's list, not whether the mandant
                    // owns the terminal.
                    inri = arbeitsplatz.remoteCardTerminalIds.Contains(kt);
                    // A remote-PIN entry counts only when one entry matches both workplace and
                    // terminal.
                    inrp = mandant.remotePinCardTerminals.Where(r => r.workplaceId == ap).Where(r => r.cardTerminalId == kt).Any();
                }
            }

            return (inml, inri, inrp);
        }
        /// <summary>
        /// Terminals are matched by ctId but reported by hostName. Two terminals sharing a host
        /// name appear once.
        /// </summary>
        private (List<string> kts, List<string> ktsRInds, List<string> ktsRPinids) ArbeitsplatzKartenterminals(CAPIJsonRiseInfomodell? infomodell, string mn, string ap)
        {
            List<string> kts = new();
            List<string> ktsRInds = new();
            List<string> ktsRPinids = new();

            if (infomodell != null)
            {
                CAPIJsonRiseMandant? mandant = infomodell.mandants.Where(m => m.mandantId == mn)?.FirstOrDefault();

                if (mandant != null)
                {
                    CAPIJsonRiseWorkplace? arbeitsplatz = infomodell.workplaces.Where(a => a.workplaceId == ap)?.FirstOrDefault();

                    if (arbeitsplatz != null)
                    {
                        // Both the local and remote lists also require the terminal to be in the
                        // mandant's cardTerminalIds.
                        kts = infomodell.cardTerminals.Where(k => mandant.cardTerminalIds.Contains(k.ctId)).Where(k => arbeitsplatz.localCardTerminalIds.Contains(k.ctId)).Select(k => k.hostName).Distinct().OrderBy(k => k).ToList();
                        ktsRInds = infomodell.cardTerminals.Where(k => mandant.cardTerminalIds.Contains(k.ctId)).Where(k => arbeitsplatz.remoteCardTerminalIds.Contains(k.ctId)).Select(k => k.hostName).Distinct().OrderBy(k => k).ToList();
                        // Unlike the two lists above, PIN terminal ids come from the mandant's
                        // remotePinCardTerminals without a cardTerminalIds check.
                        var ktids = mandant.remotePinCardTerminals.Where(rkt => rkt.workplaceId == arbeitsplatz.workplaceId).Select(rkt => rkt.cardTerminalId).ToList();
                        if (ktids.Any())
                        {
                            ktsRPinids = infomodell.cardTerminals.Where(k => ktids.Contains(k.ctId)).Select(k => k.hostName).Distinct().OrderBy(k => k).ToList();

                        }
                    }
                }
            }
            return (kts, ktsRInds, ktsRPinids);
        }
        /// <summary>
        /// In KT2AP, ID_L is the workplace and ID_R the terminal. In KT2M and AP2M, ID_L is the
        /// mandant. Local needs all three pairs present. Remote needs only a KTE2AP pair. PIN needs
        /// one RPINKTS row matching all three ids.
        /// </summary>
        private (bool inml, bool inri, bool inrp) ArbeitsplatzIsInInfoModell(CAPIJsonKoCoInfomodell infomodell, string kt, string mn, string ap)
        {
            bool inml = false;
            bool inri = false;
            bool inrp = false;

            if (infomodell != null)
            {

                inml = infomodell.KT2AP.Where(i => i.ID_L == ap).Where(i => i.ID_R == kt).Any() && infomodell.KT2M.Where(i => i.ID_L == mn).Where(i => i.ID_R == kt).Any() && infomodell.AP2M.Where(i => i.ID_L == mn).Where(i => i.ID_R == ap).Any();
                inri = infomodell.KTE2AP.Where(i => i.ID_L == ap).Where(i => i.ID_R == kt).Any();
                inrp = infomodell.RPINKTS.Where(i => i.ID_M == mn).Where(i => i.ID_AP == ap).Where(i => i.ID_KT == kt).Any();
            }

            return (inml, inri, inrp);
        }
        /// <summary>
        /// Terminal records are passed in separately and matched by CTID to give HOSTNAME. Ids with
        /// no record in kts drop out.
        /// </summary>
        private (List<string> kts, List<string> ktsRInds, List<string> ktsRPinids) ArbeitsplatzKartenterminals(CAPIJsonKoCoInfomodell infomodell, List<CAPIJsonKoCoKARTENTERMINAL> kts, string mn, string ap)
        {
            List<string> ktR = new();
            List<string> ktRInds = new();
            List<string> ktRPinids = new();


            if (infomodell != null && kts != null)
            {
                // Nothing is returned, not even PIN terminals, unless AP2M links this workplace to
                // the mandant.
                if (infomodell.AP2M.Where(i => i.ID_L == mn).Where(i => i.ID_R == ap).Any())
                {
                    var ktsInAp = infomodell.KT2AP.Where(a => a.ID_L == ap).Select(a => a.ID_R).ToList();
                    // Keeps only those workplace terminals that KT2M also assigns to the mandant.
                    var ktsInApAndInMnd = infomodell.KT2M.Where(i => i.ID_L == mn).Where(i => ktsInAp.Contains(i.ID_R)).Select(a => a.ID_R).ToList();
                    if (ktsInApAndInMnd.Any())
                    {
                        ktR = kts.Where(k => ktsInApAndInMnd.Contains(k.CTID)).Select(k => k.HOSTNAME).Distinct().OrderBy(k => k).ToList();
                    }

                    var ktsentf = infomodell.KTE2AP.Where(a => a.ID_L == ap).Select(a => a.ID_R).ToList();
                    // Unlike the flag overload, remote terminals here must also belong to the
                    // mandant through KT2M.
                    var ktsentfInApAndInMnd = infomodell.KT2M.Where(i => i.ID_L == mn).Where(i => ktsentf.Contains(i.ID_R)).Select(a => a.ID_R).ToList();
                    if (ktsentfInApAndInMnd.Any())
                    {
                        ktRInds = kts.Where(k => ktsentfInApAndInMnd.Contains(k.CTID)).Select(k => k.HOSTNAME).Distinct().OrderBy(k => k).ToList();
                    }

                    // PIN terminal ids come straight from RPINKTS rows matching mandant and
                    // workplace, without a KT2M check.
                    var rpkts = infomodell.RPINKTS.Where(m => m.ID_M == mn).Where(m => m.ID_AP == ap).Select(m => m.ID_KT).ToList();
                    if (rpkts.Any())
                    {
                        ktRPinids = kts.Where(k => rpkts.Contains(k.CTID)).Select(k => k.HOSTNAME).Distinct().OrderBy(k => k).ToList();
                    }
                }
            }
            return (ktR, ktRInds, ktRPinids);
        }
        #endregion
    }
}
