/*
 * Changes the login password of a Konnektor device and reads its call contexts (mandant, client
 * system, workplace), with a helper that makes a Secunet device hold exactly a given set of
 * contexts. Each action finds the Konnektor row by its Bezeichnung and reads its vendor id from
 * KonnektorProduktInfo. It then picks the Secunet/eHex, KoCo or RISE client library, creates a
 * client for the device's IP address with the timeout from apiTimeout, and logs in before doing
 * anything else. Credentials are written back to the Konnektor row only after the device has
 * accepted them. Every outcome, including caught exceptions, returns as JSON with a message or an
 * errormessage.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Models;
using System.Linq.Expressions;
using KoCoConnector.CAPIControllers;
using KoCoConnector.APIModel;
using RiseConnector.APIModel;
using RiseConnector.CAPIControllers;
using APISecunetConnector.APIModel;
using SecunetConnectorAPI.CAPIControllers;
using BRIRENEX.Konnektor.Controllers;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Numerics;

namespace TerminalManagementsystem.Controllers;

[Authorize]
public partial class KonnektorServicesController : Controller
{
    /// <summary>
    /// Database context for the Konnektor and KonnektorProduktInfo lookups and for saving
    /// credentials; LoadKonnektorKontexte also passes it to a new KonnektorController.
    /// </summary>
    private readonly TMSContext _context;
    /// <summary>
    /// Only passed on to KonnektorController when the contexts are rendered.
    /// </summary>
    private IConfiguration _configuration;

	public KonnektorServicesController(TMSContext context, IConfiguration configuration)
    {
        _context = context;
        _configuration = configuration;
    }

	/// <summary>
	/// Passes 30000 as a string for both default arguments of Parameters.GetParameter. The returned
	/// string is used only if it parses as an int, so "45000" gives 45000 and "abc" gives 30000.
	/// Zero or negative values parse and are passed on unchanged. It is awaited again before each
	/// CreateClient, so a changed parameter applies to the next request.
	/// </summary>
	private async Task<int> apiTimeout()
	{
		var konnektorApiTimeout = 30000;
		var konnektorApiTimeoutParameterString = await Parameters.GetParameter(_context, "KonnektorAPITimeout", konnektorApiTimeout.ToString(), konnektorApiTimeout.ToString());
		if (int.TryParse(konnektorApiTimeoutParameterString, out var konnektorApiTimeoutParameter))
		{
			konnektorApiTimeout = konnektorApiTimeoutParameter;
		}
		return konnektorApiTimeout;
	}

	/// <summary>
	/// Checks the inputs in order: bezeichnung, then benutzer and passwort, then neupasswort. Only
	/// the first missing one is reported. Exactly one of message or errormessage is set in the JSON
	/// result.
	/// </summary>
	public async Task<JsonResult> ChangePasswort(string bezeichnung, string benutzer, string passwort, string neupasswort)
	{
		string? message = null, errormessage = null;
		if (bezeichnung != null)
		{
			try
			{
				if (benutzer != null && passwort != null)
				{
					if (neupasswort != null)
					{
						// If several rows share the Bezeichnung, the first one is used; no row
						// gives the "nicht gefunden" message.
						var kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
						if (kon != null)
						{
							// A missing product row yields the default value, which matches no
							// provider branch here and ends in the unsupported-vendor message.
							var providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
							// Konnektor = Secunet
							if (providerId == KonnektorProvider.getProviderIdSecunet() || providerId == KonnektorProvider.getProviderIdeHex())
							{
								// Secunet and eHex devices share one client library. A fresh
								// client is built per request for the stored IP address.
								CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(kon.IPAddress);
								capi.CreateClient(await apiTimeout());
								if (await capi.BenutzerAnmelden(benutzer, passwort))
								{
									// When the device demands a password change after login, the
									// new password goes through the three-argument
									// BenutzerAnmelden. Otherwise ChangePassword is used while
									// logged in.
									if (capi.getPasswordChange())
									{
										if (await capi.BenutzerAnmelden(benutzer, passwort, neupasswort))
										{
											message = $"Konnektor \"{bezeichnung}\": Das Passwort zum Bentzer {benutzer} wurde geändert";
											// The stored password is replaced only after the
											// device confirmed the change. If SaveChangesAsync
											// then throws, the exception text is returned although
											// the device already has the new password.
											kon.Passwort = neupasswort;
											_context.Konnektor.Update(kon);
											await _context.SaveChangesAsync();
										}
										else
										{
											// The error text comes from the client's last response
											// and is prefixed with the Konnektor name.
											errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
										}
									}
									else
									{
										if (await capi.ChangePassword(passwort, neupasswort))
										{
											message = $"Konnektor \"{bezeichnung}\": Das Passwort zum Bentzer {benutzer} wurde geändert";
											kon.Passwort = neupasswort;
											_context.Konnektor.Update(kon);
											await _context.SaveChangesAsync();
										}
										else
										{
											errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
										}
									}
								}
								else
								{
									errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
								}
							}
							// Konnektor = KoCo
							else if (providerId == KonnektorProvider.getProviderIdKoCo())
							{
								// The KoCo flow has no forced-change case: a plain Login, then
								// ChangePassword with the old and new password.
								CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(kon.IPAddress);
								capi.CreateClient(await apiTimeout());
								if (await capi.Login(benutzer, passwort))
								{
									if (await capi.ChangePassword(passwort, neupasswort))
									{
										message = $"Konnektor \"{bezeichnung}\": Das Passwort zum Bentzer {benutzer} wurde geändert";
										kon.Passwort = neupasswort;
										_context.Konnektor.Update(kon);
										await _context.SaveChangesAsync();
									}
									else
									{
										errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
									}
								}
								else
								{
									errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
								}
							}
							// Konnektor = RISE
							else if (providerId == KonnektorProvider.getProviderIdRise())
							{
								CAPIBibliothekRise capi = new CAPIBibliothekRise(kon.IPAddress);
								capi.CreateClient(await apiTimeout());
								if (await capi.Login(benutzer, passwort))
								{
									if (await capi.ChangePassword(passwort, neupasswort))
									{
										message = $"Konnektor \"{bezeichnung}\": Das Passwort zum Bentzer {benutzer} wurde geändert";
										kon.Passwort = neupasswort;
										_context.Konnektor.Update(kon);
										await _context.SaveChangesAsync();
									}
									else
									{
										// The RISE library names its error accessor
										// getReasonPhrase in lower camel case, unlike the other
										// two.
										errormessage = $"Konnektor \"{bezeichnung}\": " + capi.getReasonPhrase(true);
									}
								}
								else
								{
									errormessage = $"Konnektor \"{bezeichnung}\": " + capi.getReasonPhrase(true);
								}
							}
							else
							{
								errormessage = $"Konnektorhersteller wird nicht unterstützt!";
							}
						}
						else
						{
							errormessage = $"Konnektor {bezeichnung} wurde nicht gefunden!";
						}
					}
					else
					{
						errormessage = $"Bitte geben Sie das neue Passwort für die Passwortänderung ein!";
					}
				}
				else
				{
					errormessage = $"Bitte geben Sie Benutzer und Passwort für den Konnektorzugang ein!";
				}
			}
			catch (Exception e)
			{
				// Database, network and client errors all end here, reduced to the innermost
				// exception's message.
				errormessage = e.GetBaseException().Message;
			}
		}
		else
		{
			errormessage = "Konnektorbezeichnung wurde nicht übergeben!";
		}
		return Json(new { message, errormessage });
	}


	/// <summary>
	/// Logs in, collects the device's contexts into KonnektorKontextView rows and renders them as
	/// HTML through KonnektorController.WriteKontexte. If the device demands a password change,
	/// passwordchange is true and no contexts are read. No errormessage is set in that case either,
	/// so the success path below runs with an empty list and count 0.
	/// </summary>
	public async Task<JsonResult> LoadKonnektorKontexte(string bezeichnung, string benutzer, string passwort)
	{
		string? message = null, errormessage = null, kontexte = null;
		int? count = null;
		bool passwordchange = false;
		List<KonnektorKontextView> konKontexte = new List<KonnektorKontextView>();
		if (bezeichnung != null)
		{
			try
			{
				if (benutzer != null && passwort != null)
				{
                	var kon = await _context.Konnektor.Where(k => k.Bezeichnung == bezeichnung).FirstOrDefaultAsync();
					if (kon != null)
					{
						var providerId = await _context.KonnektorProduktInfo.Where(p => p.KonnektorId == kon.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();
						// Konnektor = Secunet
						if (providerId == KonnektorProvider.getProviderIdSecunet() || providerId == KonnektorProvider.getProviderIdeHex())
						{
							CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(kon.IPAddress);
							capi.CreateClient(await apiTimeout());
							if (await capi.BenutzerAnmelden(benutzer, passwort))
							{
								// The flag goes back to the caller unchanged, so the page can ask
								// for a new password instead of showing contexts.
								passwordchange = capi.getPasswordChange();
								if (!passwordchange)
								{
									if (await capi.AufrufkontexteLesen())
									{
										var list = capi.GetAufrufkontexteMapping();
										if (list.Count > 0)
										{
											foreach (var item in list)
											{
												// Secunet's mapping supplies separate internal ids
												// for mandant, client system and workplace.
												konKontexte.Add(new KonnektorKontextView { MandantId = item.mandantId, MandantInternalId = item.mandantInternalId, ClientSystemId = item.clientSystemId, ClientSystemInternalId = item.clientSystemInternalId, WorkplaceId = item.arbeitsplatzId, WorkplaceInternalId = item.arbeitsplatzInternalId });
											}
										}
										else
										{
											errormessage = "Konnektor " + bezeichnung + " hat keine Kontexte geliefert!";
										}
									}
									else
									{
										errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
									}
									// This runs after the read whether or not it succeeded.
									// Credentials that logged in are therefore stored even when
									// reading the contexts failed.
									if (kon.Benutzer != benutzer || kon.Passwort != passwort)
									{
										kon.Benutzer = benutzer;
										kon.Passwort = passwort;
										_context.Konnektor.Update(kon);
										await _context.SaveChangesAsync();
									}
								}
							}
							else
							{
								errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
							}
						}
						// Konnektor = KoCo
						else if (providerId == KonnektorProvider.getProviderIdKoCo())
						{
							CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(kon.IPAddress);
							capi.CreateClient(await apiTimeout());
							if (await capi.Login(benutzer, passwort))
							{
								passwordchange = capi.getPasswordChange();
								if (!passwordchange)
								{
									if (await capi.AskForInfoModel())
									{
										CAPIJsonKoCoInfomodell infomodel = capi.GetInfoModel();
										if (infomodel.CSAPS.Count > 0)
										{
											foreach (var item in infomodel.CSAPS)
											{
												// The KoCo info model has no separate internal ids,
												// so each external ID fills both the id and the
												// internal-id field.
												konKontexte.Add(new KonnektorKontextView { MandantId = item.ID_M, MandantInternalId = item.ID_M,  ClientSystemId = item.ID_CS, ClientSystemInternalId = item.ID_CS, WorkplaceId = item.ID_AP, WorkplaceInternalId = item.ID_AP });
											}
										}
										else
										{
											errormessage = "Konnektor " + bezeichnung + " hat keine Kontexte geliefert!";
										}
									}
									else
									{
										errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
									}
									if (kon.Benutzer != benutzer || kon.Passwort != passwort)
									{
										kon.Benutzer = benutzer;
										kon.Passwort = passwort;
										_context.Konnektor.Update(kon);
										await _context.SaveChangesAsync();
									}
								}
							}
							else
							{
								errormessage = $"Konnektor \"{bezeichnung}\": " + capi.GetReasonPhrase(true);
							}
						}
						// Konnektor = RISE
						else if (providerId == KonnektorProvider.getProviderIdRise())
						{
							CAPIBibliothekRise capi = new CAPIBibliothekRise(kon.IPAddress);
							capi.CreateClient(await apiTimeout());
							if (await capi.Login(benutzer, passwort))
							{
								passwordchange = capi.getPasswordChange();
								if (!passwordchange)
								{
									if (await capi.AskForInfoModel())
									{
										CAPIJsonRiseInfomodell infomodel = capi.getInfoModel();
										if (infomodel.mandants.Count > 0)
										{
											foreach (var m in infomodel.mandants)
											{
												// RISE nests workplaces under mandants, giving one
												// row per client system/workplace pair. A mandant
												// with no entries adds no row, so non-empty mandants
												// that are all empty give an empty list without an
												// error.
												foreach (var c in m.clientSystemWorkplaces)
												{
													konKontexte.Add(new KonnektorKontextView { MandantId = m.mandantId, MandantInternalId = m.mandantId,  ClientSystemId = c.clientSystemId, ClientSystemInternalId = c.clientSystemId, WorkplaceId = c.workplaceId, WorkplaceInternalId = c.workplaceId });
												}
											}
										}
										else
										{
											errormessage = "Konnektor " + bezeichnung + " hat keine Kontexte geliefert!";
										}
									}
									else
									{
										errormessage = $"Konnektor \"{bezeichnung}\": " + capi.getReasonPhrase(true);
									}
									if (kon.Benutzer != benutzer || kon.Passwort != passwort)
									{
										kon.Benutzer = benutzer;
										kon.Passwort = passwort;
										_context.Konnektor.Update(kon);
										await _context.SaveChangesAsync();
									}
								}
							}
							else
							{
								errormessage = $"Konnektor \"{bezeichnung}\": " + capi.getReasonPhrase(true);
							}
						}
						else
						{
							errormessage = $"Konnektorhersteller wird nicht unterstützt!";
						}
					}
					else
					{
						errormessage = $"Konnektor " + bezeichnung + " wurde nicht gefunden!";
					}
					// HTML is produced only without an error. The hidden input carries the
					// HTML-encoded Bezeichnung with the rendered rows.
					if (errormessage == null)
					{
						kontexte = "<input type=\"hidden\" class=\"bezeichnung\" value=\"" + System.Net.WebUtility.HtmlEncode(bezeichnung) + "\"/>";
						// A KonnektorController is created here only to call WriteKontexte on the
						// collected rows.
						KonnektorController kg = new KonnektorController(_context, _configuration);
						kontexte += kg.WriteKontexte(konKontexte);
						count = konKontexte.Count;
						message = "Die Kontexte wurden erfolgreich geladen.";
					}
				}
				else
				{
					errormessage = $"Bitte geben Sie Benutzer und Passwort für den Konnektorzugang ein!";
				}
			}
			catch (Exception e)
			{
				errormessage = e.GetBaseException().Message;
			}
		}
		else
		{
			errormessage = "Konnektorbezeichnung wurde nicht übergeben!";
		}
		// konkontexte is always serialized; it is an empty array when nothing was read.
		return Json(new { message, errormessage, passwordchange, kontexte, konkontexte = JsonSerializer.Serialize(konKontexte), count });
	}

	/// <summary>
	/// Makes the Secunet device's mandants, client systems and workplaces match the distinct ids in
	/// kontextList. It deletes entries the infomodel has but the list lacks, and creates the
	/// missing ones. The stages run in this order, and each later stage is skipped once an earlier
	/// one set an error. It then reads back the internal ids, sends the mapping and rereads the
	/// infomodel. It returns the last error and the list, which may be a new one.
	/// </summary>
	private async Task<(string? errormessage, List<KonnektorKontextView> kontextList)> syncContextWithSecunetConnector(CAPIBibliothekSecunet capi, CAPIInfomodell infomodel, List<KonnektorKontextView> kontextList)
	{
		string? errormessage = null;
		// Distinct means duplicate ids create at most one entity. For example, two rows with
		// mandant "M1" lead to a single MandantAnlegen call.
		List<string> mandanten = kontextList.Select(m => m.MandantId).Distinct().ToList();
		List<string> clientsysteme = kontextList.Select(m => m.ClientSystemId).Distinct().ToList();
		List<string> arbeitsplaetze = kontextList.Select(m => m.WorkplaceId).Distinct().ToList();
		var mnds = infomodel.mandanten;
		foreach (var m in mnds)
		{
			if (!mandanten.Contains(m.mandantId))
			{
				// Deletion uses the infomodel's internalId, while creation sends only the external
				// id. Internal ids for new entries are filled in later from the read-back.
				if (!(await capi.MandantLoeschen(m.internalId)))
				{
					// Loops keep going after a failure, and each failure overwrites errormessage,
					// so only the last failure's text survives.
					errormessage = capi.GetReasonPhrase(true);
				}
			}
		}
		foreach (var m in mandanten)
		{
			if (!(mnds.Select(m => m.mandantId).ToList()).Contains(m))
			{
				var mand = new CAPIMandant { mandantId = m };
				if (!(await capi.MandantAnlegen(mand)))
				{
					errormessage = capi.GetReasonPhrase(true);
				}
			}
		}

		// Client systems are changed only if the mandant stage succeeded. The check at 425
		// likewise covers both earlier stages before workplaces are touched.
		if (errormessage == null)
		{
			var clss = infomodel.clientSystems;
			foreach (var c in clss)
			{
				if (!clientsysteme.Contains(c.clientSystemId))
				{
					if (!(await capi.ClientsystemLoeschen(c.internalId)))
					{
						errormessage = capi.GetReasonPhrase(true);
					}
				}
			}

			foreach (var c in clientsysteme)
			{
				if (!(clss.Select(m => m.clientSystemId).ToList()).Contains(c))
				{
					var cs = new CAPIClientsystem { clientSystemId = c };
					if (!(await capi.ClientsystemAnlegen(cs)))
					{
						errormessage = capi.GetReasonPhrase(true);
					}
				}
			}
		}
		if (errormessage == null)
		{
			var aps = infomodel.arbeitsplaetze;
			foreach (var a in aps)
			{
				if (!arbeitsplaetze.Contains(a.arbeitsplatzId))
				{
					if (!(await capi.ArbeitsplatzLoeschen(a.internalId)))
					{
						errormessage = capi.GetReasonPhrase(true);
					}
				}
			}

			foreach (var a in arbeitsplaetze)
			{
				if (!(aps.Select(m => m.arbeitsplatzId).ToList()).Contains(a))
				{
					var ap = new CAPIArbeitsplatz { arbeitsplatzId = a };
					if (!(await capi.ArbeitsplatzAnlegen(ap)))
					{
						errormessage = capi.GetReasonPhrase(true);
					}
				}
			}
		}

		// The read-back runs even after a failed stage, so internal ids are refreshed for whatever
		// exists. A read failure here overwrites any earlier message.
		if (await capi.MandantenLesen())
		{
			var mands = capi.GetMandanten();
			foreach (var mnd in mands)
			{
				// Every row with this mandantId gets the internal id; rows with no match keep
				// their previous value.
				kontextList.Where(m => m.MandantId == mnd.mandantId).ToList().ForEach(m => m.MandantInternalId = mnd.internalId);
			}
		}
		else
		{

			errormessage = capi.GetReasonPhrase(true);
		}
		if (await capi.ClientsystemeLesen())
		{
			var clienst = capi.GetClientsysteme();
			foreach (var cls in clienst)
			{
				kontextList.Where(c => c.ClientSystemId == cls.clientSystemId).ToList().ForEach(c => c.ClientSystemInternalId = cls.internalId);
			}
		}
		else
		{
			errormessage = capi.GetReasonPhrase(true);
		}
		if (await capi.ArbeitsplaetzeLesen())
		{
			var arbps = capi.GetArbeitsplaetze();
			foreach (var ap in arbps)
			{
				kontextList.Where(a => a.WorkplaceId == ap.arbeitsplatzId).ToList().ForEach(a => a.WorkplaceInternalId = ap.internalId);
			}
		}
		else
		{
			errormessage = capi.GetReasonPhrase(true);
		}

		// The mapping is built from the internal ids, so it has to wait for the read-back above
		// and is sent only if no error occurred.
		if (errormessage == null)
		{
			List<CAPIAufrufkontextMappingBackup> backupMapping = new List<CAPIAufrufkontextMappingBackup>();
			foreach (KonnektorKontextView k in kontextList)
			{
				backupMapping.Add(new CAPIAufrufkontextMappingBackup() { mandantInternalId = k.MandantInternalId, clientSystemInternalId = k.ClientSystemInternalId, arbeitsplatzInternalId = k.WorkplaceInternalId });
			}
			// The full mapping is sent, one entry per row of kontextList.
			if (await capi.AufrufkontexteAktualisieren(backupMapping))
			{
				// On success the list is rebuilt from the device's own contexts. If
				// InfomodellLesen fails, no error is set and the caller gets the list with the
				// refreshed internal ids.
				if (await capi.InfomodellLesen())
				{
					kontextList = new List<KonnektorKontextView>();
					infomodel = capi.GetInfomodell();
					foreach (var item in infomodel.aufrufkontexte)
					{
						kontextList.Add(new KonnektorKontextView { MandantId = item.mandantId, MandantInternalId = item.mandantInternalId, ClientSystemId = item.clientSystemId, ClientSystemInternalId = item.clientSystemInternalId, WorkplaceId = item.arbeitsplatzId, WorkplaceInternalId = item.arbeitsplatzInternalId });
					}
				}
			}
			else
			{
				errormessage = capi.GetReasonPhrase(true);
			}
		}

		// Assigning infomodel and kontextList above changes only these locals. The caller sees the
		// rebuilt list only through this return value.
		return (errormessage, kontextList);
	}

}
