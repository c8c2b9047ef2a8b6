/*
 * Reconciles a RISE connector info model with the connector context rows so that its mandants,
 * client systems and workplaces match the IDs in those rows. The method first prunes mandants and
 * their ID lists, pair entries and remote PIN terminals that no context row still uses. It then
 * adds missing mandants, IDs and client-system/workplace pairs from each row. Finally it does the
 * same remove-then-add pass for the top-level client system and workplace lists. The passed model
 * is changed in place and also returned.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using RiseConnector.APIModel;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        private RiseConnector.APIModel.CAPIJsonRiseInfomodell syncContextWithRiseConnector(RiseConnector.APIModel.CAPIJsonRiseInfomodell infomodel, List<KonnektorKontextView> kontextList)
        {
            // Distinct IDs from all rows serve as the allowed sets for every membership test
            // below. For rows (M1,CS1,WP1) and (M1,CS1,WP2), this gives mandantIDs [M1], client
            // systems [CS1] and workplaces [WP1,WP2].
            List<string> mandantIDs = kontextList.Select(m => m.MandantId).Distinct().ToList();

			List<string> clientsystemsIDSList = kontextList.Select(m => m.ClientSystemId).Distinct().ToList();

			List<string> workplaceIdList = kontextList.Select(m => m.WorkplaceId).Distinct().ToList();

            #region remove old Data

            // Each removal loop walks a copy and removes from the original list, because removing
            // from a List<T> during its own foreach throws InvalidOperationException.
            List<RiseConnector.APIModel.CAPIJsonRiseMandant> infomodelMandanteList = new List<RiseConnector.APIModel.CAPIJsonRiseMandant>(infomodel.mandants);
			foreach (RiseConnector.APIModel.CAPIJsonRiseMandant rcMandant in infomodelMandanteList)
			{
                if (!mandantIDs.Contains(rcMandant.mandantId))
                {
                    infomodel.mandants.Remove(rcMandant);
				}
                else
                {
                    // These tests use IDs gathered from all rows, not only this mandant's rows, so
                    // a client system or workplace used by any mandant is kept here.
                    List<string> cslist = new List<string>(rcMandant.clientSystemIds);
                    foreach (string csSys in cslist)
                    {
                        if (!clientsystemsIDSList.Contains(csSys))
                        {
                            rcMandant.clientSystemIds.Remove(csSys);
                        }
                    }
					
                    List<string> worklist = new List<string>(rcMandant.workplaceIds);
                    foreach (string ws in worklist)
                    {
                        if (!workplaceIdList.Contains(ws))
                        {
                            rcMandant.workplaceIds.Remove(ws);
						}
					}

                    List<RiseConnector.APIModel.CAPIJsonRiseClientSystemWorkplace> csWpList = new List<RiseConnector.APIModel.CAPIJsonRiseClientSystemWorkplace>(rcMandant.clientSystemWorkplaces);
                    foreach (RiseConnector.APIModel.CAPIJsonRiseClientSystemWorkplace csWp in csWpList)
					{
                        // A pair is dropped if either its client system or its workplace is no
                        // longer in the context.
                        if (!clientsystemsIDSList.Contains(csWp.clientSystemId) || !workplaceIdList.Contains(csWp.workplaceId))
                        {
                            rcMandant.clientSystemWorkplaces.Remove(csWp);
						}
					}
					// Remote PIN card terminals are tested only by workplace; other fields are not
					// checked.
					List<RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal> pinCardTerminalList = new List<RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal>(rcMandant.remotePinCardTerminals);
					foreach (RiseConnector.APIModel.CAPIJsonRiseRemotePinCardTerminal pinTerminal in pinCardTerminalList)
					{
						if (!workplaceIdList.Contains(pinTerminal.workplaceId))
						{
							rcMandant.remotePinCardTerminals.Remove(pinTerminal);
						}
					}
				}
            }
            #endregion

            #region add new Data
            // Existing mandants keep their cardTerminalIds and managedSmbIccns unchanged; this
            // pass only adds client systems, workplaces and pairs.
            foreach (KonnektorKontextView kontext in kontextList)
            {
                RiseConnector.APIModel.CAPIJsonRiseMandant targetMandant = infomodel.mandants.Where(m => m.mandantId == kontext.MandantId).FirstOrDefault();
                if(targetMandant == null)
                {
					
                    // A new mandant starts with empty lists for everything except its ID. A later
                    // row with the same MandantId finds it through the lookup above and goes to
                    // the else branch.
                    infomodel.mandants.Add(new CAPIJsonRiseMandant()
                    {
                        cardTerminalIds = new List<string>(),//nur mit der API füllen
                        clientSystemIds = new List<string>(),
                        clientSystemWorkplaces = new List<CAPIJsonRiseClientSystemWorkplace>(),
                        managedSmbIccns = new List<string>(),
                        mandantId = kontext.MandantId,
                        remotePinCardTerminals = new List<CAPIJsonRiseRemotePinCardTerminal>(),
                        workplaceIds = new List<string>()

                    });
                    // The new mandant was just appended, so index Count-1 addresses it.
                    infomodel.mandants[infomodel.mandants.Count-1].clientSystemIds.Add(kontext.ClientSystemId);
                    infomodel.mandants[infomodel.mandants.Count - 1].workplaceIds.Add(kontext.WorkplaceId);
                    infomodel.mandants[infomodel.mandants.Count - 1].clientSystemWorkplaces.Add(new CAPIJsonRiseClientSystemWorkplace() { 
                        clientSystemId = kontext.ClientSystemId,
                        workplaceId = kontext.WorkplaceId
					});
				}
                else
                {
                    // Only the exact client system and workplace combination is checked, so no
                    // duplicate pair is added. The two ID lists below are deduplicated separately.
                    if (!targetMandant.clientSystemWorkplaces.Where(c => c.clientSystemId == kontext.ClientSystemId).Where(w => w.workplaceId == kontext.WorkplaceId).Any())
                    {
                        targetMandant.clientSystemWorkplaces.Add(new CAPIJsonRiseClientSystemWorkplace()
                        {
	                        clientSystemId = kontext.ClientSystemId,
	                        workplaceId = kontext.WorkplaceId
                        });
                    }
                    if (!targetMandant.workplaceIds.Contains(kontext.WorkplaceId))
                    {
                        targetMandant.workplaceIds.Add(kontext.WorkplaceId);
					}
					if (!targetMandant.clientSystemIds.Contains(kontext.ClientSystemId))
					{
						targetMandant.clientSystemIds.Add(kontext.ClientSystemId);
					}
				}
            }
            #endregion




            #region clientsystems
            // Top-level client systems absent from the context are removed. Each one still present
            // keeps its existing authProperties.
            List<CAPIJsonRiseClientSystem> infomodelCSList = new List<RiseConnector.APIModel.CAPIJsonRiseClientSystem>(infomodel.clientSystems);
            foreach (CAPIJsonRiseClientSystem csSys in infomodelCSList)
            {
                if (!clientsystemsIDSList.Contains(csSys.clientSystemId))
                {
                    infomodel.clientSystems.Remove(csSys);
                }
            }
            // The ID list is taken from the snapshot made before removal. Removed IDs are never
            // context IDs, so every context client system missing from the model still gets a new
            // entry with empty authProperties.
            List<string> pinInfomodelCSList = infomodelCSList.Select(c => c.clientSystemId).ToList();
            foreach (string contextCs in clientsystemsIDSList)
            {
                
                if (!pinInfomodelCSList.Contains(contextCs))
                {
                    infomodel.clientSystems.Add(new CAPIJsonRiseClientSystem()
                    {
                        clientSystemId = contextCs,
                        authProperties = new List<CAPIJsonRiseClientSystemauthProperty>()
                        
                    });
                }
            }
            #endregion


			#region workplaces 

            // Workplaces are reconciled the same way; new entries get empty local and remote card
            // terminal ID lists.
            List<CAPIJsonRiseWorkplace> infomodelWPList = new List<CAPIJsonRiseWorkplace>(infomodel.workplaces);
			foreach (CAPIJsonRiseWorkplace wP in infomodelWPList)
			{
				if (!workplaceIdList.Contains(wP.workplaceId))
				{
					infomodel.workplaces.Remove(wP);
				}
			}
			List<string> pinInfomodelWPList = infomodelWPList.Select(c => c.workplaceId).ToList();
			foreach (string contextWP in workplaceIdList)
			{

				if (!pinInfomodelWPList.Contains(contextWP))
				{
					infomodel.workplaces.Add(new CAPIJsonRiseWorkplace()
					{
						workplaceId = contextWP,
                        localCardTerminalIds = new List<string>(),
                        remoteCardTerminalIds = new List<string>()
					});
				}
			}
			#endregion

			// The returned object is the same instance as the infomodel argument.
			return infomodel;

		}
    }
}
