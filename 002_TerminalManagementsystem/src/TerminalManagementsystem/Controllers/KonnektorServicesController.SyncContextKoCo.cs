/*
 * Brings a connector info model in line with a list of context rows, each naming a mandant, a
 * client system and a workplace. The helper first makes the mandant, client-system and workplace
 * lists hold exactly the distinct IDs the rows use. It then drops relation entries that point at
 * IDs no longer present and adds any missing triples with their two pairwise links. Finally it
 * prunes the remaining relation lists the same way. The passed model is edited in place and also
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BRIRENEX.Konnektor.Models;
using KoCoConnector;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {

        #region private Helpers

        /// <summary>
        /// With an empty kontextList, every entity and relation list handled here ends up empty,
        /// because each relation checks at least a mandant or a workplace ID.
        /// </summary>
        private KoCoConnector.APIModel.CAPIJsonKoCoInfomodell syncContextWithKoCoConnector(KoCoConnector.APIModel.CAPIJsonKoCoInfomodell infomodel, List<KonnektorKontextView> kontextList)
        {

            // These distinct ID sets are the targets. An entity list keeps an entry only if its ID
            // is in the matching set, and gains one entry for each set ID it lacks.
            var mandantenInKontextList = kontextList.Select(m => m.MandantId).Distinct().ToList();
            var clientsystemInKontextList = kontextList.Select(m => m.ClientSystemId).Distinct().ToList();
            var workplaceInKontextList = kontextList.Select(m => m.WorkplaceId).Distinct().ToList();


            // The loop walks a copy, so removing from infomodel.MANDANTEN does not change the
            // sequence being enumerated. The copy is also reused below as the list of IDs present
            // before syncing.
            List<KoCoConnector.APIModel.CAPIJsonKoCoMANDANTEN> mandantenList = new List<KoCoConnector.APIModel.CAPIJsonKoCoMANDANTEN>(infomodel.MANDANTEN);
            foreach (var mandant in mandantenList)
            {
                if (!mandantenInKontextList.Contains(mandant.ID))
                {
                    infomodel.MANDANTEN.Remove(mandant);
                }
            }
            foreach (var mandantid in mandantenInKontextList)
            {
                // Only missing IDs are added, and with nothing but ID set, so other fields stay at
                // their defaults. Existing entries with a kept ID, including duplicates, are left
                // untouched.
                if (!mandantenList.Select(m => m.ID).ToList().Contains(mandantid))
                {
                    infomodel.MANDANTEN.Add(new KoCoConnector.APIModel.CAPIJsonKoCoMANDANTEN() { ID = mandantid });
                }
            }

            List<KoCoConnector.APIModel.CAPIJsonKoCoCLIENTSYSTEME> clientsystemList = new List<KoCoConnector.APIModel.CAPIJsonKoCoCLIENTSYSTEME>(infomodel.CLIENTSYSTEME);
            foreach (var clientsystem in clientsystemList)
            {
                if (!clientsystemInKontextList.Contains(clientsystem.ID))
                {
                    infomodel.CLIENTSYSTEME.Remove(clientsystem);
                }
            }
            foreach (var clientsystemid in clientsystemInKontextList)
            {
                if (!clientsystemList.Select(c => c.ID).ToList().Contains(clientsystemid))
                {
                    infomodel.CLIENTSYSTEME.Add(new KoCoConnector.APIModel.CAPIJsonKoCoCLIENTSYSTEME() { ID = clientsystemid });
                }
            }


            List<KoCoConnector.APIModel.CAPIJsonKoCoARBEITSPLAETZE> arbeitsplatzList = new List<KoCoConnector.APIModel.CAPIJsonKoCoARBEITSPLAETZE>(infomodel.ARBEITSPLAETZE);
            foreach (var arbeitsplatz in arbeitsplatzList)
            {
                if (!workplaceInKontextList.Contains(arbeitsplatz.ID))
                {
                    infomodel.ARBEITSPLAETZE.Remove(arbeitsplatz);
                }
            }
            foreach (var arbeitsplatzid in workplaceInKontextList)
            {
                if (!arbeitsplatzList.Select(a => a.ID).ToList().Contains(arbeitsplatzid))
                {
                    infomodel.ARBEITSPLAETZE.Add(new KoCoConnector.APIModel.CAPIJsonKoCoARBEITSPLAETZE() { ID = arbeitsplatzid });
                }
            }


            // This pruning must run after the three entity lists are synced, since it checks
            // against their current contents. An entry is dropped if either end is gone, and one
            // with both ends gone is passed to Remove twice.
            List<KoCoConnector.APIModel.CAPIJsonKoCoCS2M> cs2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoCS2M>(infomodel.CS2M);
            foreach (var cs2m in cs2mList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(cs2m.ID_L))
                {
                    infomodel.CS2M.Remove(cs2m);
                }
                if (!infomodel.CLIENTSYSTEME.Select(m => m.ID).ToList().Contains(cs2m.ID_R))
                {
                    infomodel.CS2M.Remove(cs2m);
                }
            }


            List<KoCoConnector.APIModel.CAPIJsonKoCoAP2M> ap2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoAP2M>(infomodel.AP2M);
            foreach (var ap2m in ap2mList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(ap2m.ID_L))
                {
                    infomodel.AP2M.Remove(ap2m);
                }
                if (!infomodel.ARBEITSPLAETZE.Select(m => m.ID).ToList().Contains(ap2m.ID_R))
                {
                    infomodel.AP2M.Remove(ap2m);
                }
            }


            // A CSAPS triple survives only if its mandant, client system and workplace all still
            // exist.
            List<KoCoConnector.APIModel.CAPIJsonKoCoCSAPS> csapsList = new List<KoCoConnector.APIModel.CAPIJsonKoCoCSAPS>(infomodel.CSAPS);
            foreach (var csaps in csapsList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(csaps.ID_M))
                {
                    infomodel.CSAPS.Remove(csaps);
                }
                if (!infomodel.CLIENTSYSTEME.Select(m => m.ID).ToList().Contains(csaps.ID_CS))
                {
                    infomodel.CSAPS.Remove(csaps);
                }
                if (!infomodel.ARBEITSPLAETZE.Select(m => m.ID).ToList().Contains(csaps.ID_AP))
                {
                    infomodel.CSAPS.Remove(csaps);
                }
            }

            // This pass follows the pruning, and every ID it uses is already in the entity lists,
            // so new links never point at missing entries. For rows (M1, CS1, AP1) and (M1, CS2,
            // AP1), it adds two CSAPS triples and CS2M pairs (M1, CS1) and (M1, CS2). It adds only
            // one AP2M pair (M1, AP1), because the second row finds it already there.
            foreach (var kontext in kontextList)
            {
                if (!infomodel.CSAPS.Where(m => m.ID_M == kontext.MandantId).Where(c => c.ID_CS == kontext.ClientSystemId).Where(w => w.ID_AP == kontext.WorkplaceId).Any())
                {
                    infomodel.CSAPS.Add(new KoCoConnector.APIModel.CAPIJsonKoCoCSAPS() { ID_M = kontext.MandantId, ID_CS = kontext.ClientSystemId, ID_AP = kontext.WorkplaceId });
                }
                if (!infomodel.AP2M.Where(m => m.ID_L == kontext.MandantId).Where(w => w.ID_R == kontext.WorkplaceId).Any())
                {
                    infomodel.AP2M.Add(new KoCoConnector.APIModel.CAPIJsonKoCoAP2M() { ID_L = kontext.MandantId, ID_R = kontext.WorkplaceId });
                }
                if (!infomodel.CS2M.Where(m => m.ID_L == kontext.MandantId).Where(m => m.ID_R == kontext.ClientSystemId).Any())
                {
                    infomodel.CS2M.Add(new KoCoConnector.APIModel.CAPIJsonKoCoCS2M() { ID_L = kontext.MandantId, ID_R = kontext.ClientSystemId });
                }
            }

            // From here on, the lists are only pruned, never filled, and SMB2M and KT2M are
            // checked on their ID_L side against mandants only.
            List<KoCoConnector.APIModel.CAPIJsonKoCoSMB2M> smb2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoSMB2M>(infomodel.SMB2M);
            foreach (var smb2m in smb2mList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(smb2m.ID_L))
                {
                    infomodel.SMB2M.Remove(smb2m);
                }
            }

            List<KoCoConnector.APIModel.CAPIJsonKoCoKT2M> kt2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoKT2M>(infomodel.KT2M);
            foreach (var kt2m in kt2mList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(kt2m.ID_L))
                {
                    infomodel.KT2M.Remove(kt2m);
                }
            }

            // KT2AP and KTE2AP entries are kept or dropped by whether their ID_L is a current
            // workplace ID.
            List<KoCoConnector.APIModel.CAPIJsonKoCoKT2AP> kt2ap2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoKT2AP>(infomodel.KT2AP);
            foreach (var kt2ap in kt2ap2mList)
            {
                if (!infomodel.ARBEITSPLAETZE.Select(m => m.ID).ToList().Contains(kt2ap.ID_L))
                {
                    infomodel.KT2AP.Remove(kt2ap);
                }
            }

            List<KoCoConnector.APIModel.CAPIJsonKoCoKTE2AP> kte2ap2mList = new List<KoCoConnector.APIModel.CAPIJsonKoCoKTE2AP>(infomodel.KTE2AP);
            foreach (var kte2ap in kte2ap2mList)
            {
                if (!infomodel.ARBEITSPLAETZE.Select(m => m.ID).ToList().Contains(kte2ap.ID_L))
                {
                    infomodel.KTE2AP.Remove(kte2ap);
                }
            }

            // RPINKTS entries need both their mandant and their workplace to remain. As with the
            // pairs above, an entry missing both is removed twice.
            List<KoCoConnector.APIModel.CAPIJsonKoCoRPINKT> rpinktList = new List<KoCoConnector.APIModel.CAPIJsonKoCoRPINKT>(infomodel.RPINKTS);
            foreach (var rpinkt in rpinktList)
            {
                if (!infomodel.MANDANTEN.Select(m => m.ID).ToList().Contains(rpinkt.ID_M))
                {
                    infomodel.RPINKTS.Remove(rpinkt);
                }
                if (!infomodel.ARBEITSPLAETZE.Select(m => m.ID).ToList().Contains(rpinkt.ID_AP))
                {
                    infomodel.RPINKTS.Remove(rpinkt);
                }
            }

            // The returned object is the same instance that was passed in, so callers holding
            // infomodel already see every change.
            return infomodel;
        }
        #endregion
    }
}
