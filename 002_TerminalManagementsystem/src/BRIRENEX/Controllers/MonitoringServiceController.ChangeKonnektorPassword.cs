/*
 * Changes the admin password on every konnektor in the event action's konnektor group whose
 * LANStatus is true. Each konnektor logs in with its stored user and password through a
 * vendor-specific CAPI client, chosen by the ProductVendorID in KonnektorProduktInfo, and then
 * changes the password to the event action's Parameterwert. The new password is stored in the
 * database only when the konnektor reports success. Each konnektor's outcome is collected through
 * SetKonnektorStatus and combined with the event's Ereignisparameter into one JSONEventResult by
 * SetEventResult. The error flag is returned alongside it.
 */
using System.Text.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using KoCoConnector.CAPIControllers;

namespace BRIRENEX.Controllers
{
    /// <summary>
    /// Main controller class for the Monitoring service calls.
    /// </summary>
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Changes the admin password on all konnektors of the group assigned to the event action.
        /// </summary>
        /// <returns>The event result and the error flag.</returns>
        /// <param name="_dbcontext">Database context.</param>
        /// <param name="ereignisaktion">Event action.</param>
        private async Task<(JSONEventResult evtresult, bool error)> changeKonnektorPassword(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // Starts false and is only ever set to true, so one failing konnektor, or an empty
            // group, marks the whole event action as failed even if other konnektors succeeded.
            bool error = false;
            // Gets one entry per konnektor in name order, or a single entry with no konnektor when
            // the group query returns nothing.
            List<JSONKonnektor> jsnkons = new List<JSONKonnektor>();

            // Konnektor holen
            List<Konnektor.Models.Konnektor> konnektoren = await _dbcontext.Konnektor
                .Where(k => _dbcontext.KonnektorGruppe
                    .Where(g => g.Gruppe.Gruppentyp == "Konnektor"
                        && g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.KonnektorId)
                    .Contains(k.KonnektorId))
                .Where(k => k.LANStatus == true)
                .OrderBy(k => k.Bezeichnung)
                .ToListAsync();

            // Eregnisparameter zum Ereignis aus der DB holen.
            Ereignisparameter ereignisparameters = await _dbcontext.Ereignisparameter
                .Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();

            // Neues Admin-Passwort festlegen.
            string newadminpassword = null;
            // A null or empty Parameterwert is treated the same way and leaves newadminpassword
            // null.
            if (!string.IsNullOrEmpty(ereignisaktion.Parameterwert))
            {
                newadminpassword = ereignisaktion.Parameterwert;
            }

            // Hat das Ereignis einem Konnektorgruppen zugeordnet?
            if (konnektoren.Count != 0)
            {
                // Konnektor-API-Timeout aus DB holen und prüfen
                int ConnectorModulTimeout = 30000; // default
                // Reads the KonnektorAPITimeout parameter and passes 30000 as the fallback value
                // in both positions.
                string sTimeOut = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", ConnectorModulTimeout.ToString(), ConnectorModulTimeout.ToString());
                int iTimeOut;
                // A value that does not parse keeps the default. For example, "45000" gives 45000,
                // while "abc" or an empty string leaves 30000. The result is passed to
                // CreateClient for every vendor client below.
                if (int.TryParse(sTimeOut, out iTimeOut))
                {
                    ConnectorModulTimeout = iTimeOut;
                }

                // Alle Konnektoren
                foreach (Konnektor.Models.Konnektor konnektor in konnektoren)
                {
                    // Per konnektor, message holds a failure text and result holds a success text.
                    // Which one is filled decides whether the entry counts as an error.
                    string message = null;
                    string result = null;

                    // Hersteller-ID des Konnektors aus der DB holen.
                    string vendorId = await _dbcontext.KonnektorProduktInfo
                        .Where(p => p.KonnektorId == konnektor.KonnektorId)
                        .Select(p => p.ProductVendorID)
                        .FirstOrDefaultAsync();


                    // Anhand des Gerätepasswort-Benutzers und des Passworts am Konnektor das neue Passwort ändern.
                    string adminKonBenutzer = null;
                    string adminPassword = null;

                    // Hole den KonnektorBenutzer am Konnektor.
                    adminKonBenutzer = konnektor.Benutzer;
                    // Without a stored user no login is possible, so the konnektor is reported as
                    // failed without contacting it.
                    if (adminKonBenutzer is null)
                    {
                        message = "Benutzer im Konnektor nicht gesetzt";
                        error = true;

                        jsnkons.Add(SetKonnektorStatus(konnektor, null, null, message));
                    }
                    else
                    {
                        // Hole das Admin-Passwort vom Konnektor.
                        adminPassword = konnektor.Passwort;
                        // The same applies to a missing stored password, which is also needed as
                        // the old password in ChangePassword.
                        if (adminPassword is null)
                        {
                            message = "Passwort im Konnektor nicht gesetzt";
                            error = true;

                            jsnkons.Add(SetKonnektorStatus(konnektor, null, null, message));
                        }
                        else
                        {
                            // When the stored password already equals the new one, the konnektor
                            // is not contacted. This case is reported as a result, not an error,
                            // so it does not set the error flag.
                            if (newadminpassword == adminPassword)
                            {
                                result = "Das neue und alte Passwort sind identisch, daher wurde das Passwort am Konnektor nicht geändert";

                                jsnkons.Add(SetKonnektorStatus(konnektor, null, result, null));
                            }
                            else
                            {
                                // Rise
                                if (vendorId == KonnektorProvider.getProviderIdRise())
                                {
                                    // The try covers client creation, login, the password change
                                    // and SaveChangesAsync. Any exception, including a database
                                    // failure after the device already changed its password,
                                    // becomes this konnektor's message, and the loop continues
                                    // with the next konnektor.
                                    try
                                    {
                                        CAPIBibliothekRise cardtermapi = new CAPIBibliothekRise(konnektor.IPAddress, null);
                                        // The client is created with the configured timeout before
                                        // Login, and Login depends on it.
                                        cardtermapi.CreateClient(ConnectorModulTimeout);

                                        // A failed login reports getReasonPhrase(false), while a
                                        // failed change after a successful login reports
                                        // getReasonPhrase(true). The argument therefore tells the
                                        // client which call to describe.
                                        if (await cardtermapi.Login(adminKonBenutzer, adminPassword) == true)
                                        {
                                            // Passwort ändern
                                            if (await cardtermapi.ChangePassword(adminPassword, newadminpassword) == true)
                                            {
                                                result = "Password wurde geändert.";

                                                // The stored password is replaced only after the
                                                // konnektor accepted the change, so the next login
                                                // uses the password the device now expects.
                                                konnektor.Passwort = newadminpassword;
                                                _dbcontext.Konnektor.Update(konnektor);

                                                // Saving inside the loop commits each success right
                                                // away. Konnektors changed earlier stay persisted
                                                // even if a later one fails.
                                                await _dbcontext.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = cardtermapi.getReasonPhrase(true);
                                            }
                                        }
                                        else
                                        {
                                            message = cardtermapi.getReasonPhrase(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        message = ex.Message;
                                    }
                                }
                                // Secunet & eHEX
                                else if (vendorId == KonnektorProvider.getProviderIdSecunet() || vendorId == KonnektorProvider.getProviderIdeHex())
                                {
                                    try
                                    {
                                        // Secunet and eHEX konnektors share this client. Its login
                                        // method is BenutzerAnmelden, with null as the third
                                        // argument.
                                        CAPIBibliothekSecunet cardtermapi = new CAPIBibliothekSecunet(konnektor.IPAddress, null);
                                        cardtermapi.CreateClient(ConnectorModulTimeout);

                                        // As in the Rise branch, failing here reports
                                        // GetReasonPhrase(false) and skips the change.
                                        if (await cardtermapi.BenutzerAnmelden(adminKonBenutzer, adminPassword, null) == true)
                                        {
                                            // Passwort ändern
                                            if (await cardtermapi.ChangePassword(adminPassword, newadminpassword) == true)
                                            {
                                                result = "Password wurde geändert.";

                                                konnektor.Passwort = newadminpassword;
                                                _dbcontext.Konnektor.Update(konnektor);

                                                // The save is per konnektor here as well, so a
                                                // failure on a later konnektor does not undo this
                                                // one.
                                                await _dbcontext.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = cardtermapi.GetReasonPhrase(true);
                                            }
                                        }
                                        else
                                        {
                                            message = cardtermapi.GetReasonPhrase(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        message = ex.Message;
                                    }
                                }
                                // KoCo
                                else if (vendorId == KonnektorProvider.getProviderIdKoCo())
                                {
                                    try
                                    {
                                        // The KoCo client follows the same create, login and
                                        // change sequence as the Rise client.
                                        CAPIBibliothekKoCo cardtermapi = new CAPIBibliothekKoCo(konnektor.IPAddress, null);
                                        cardtermapi.CreateClient(ConnectorModulTimeout);

                                        if (await cardtermapi.Login(adminKonBenutzer, adminPassword) == true)
                                        {
                                            // Passwort ändern
                                            if (await cardtermapi.ChangePassword(adminPassword, newadminpassword) == true)
                                            {
                                                // The success path matches the other vendors: result
                                                // text, updated password, update and save.
                                                result = "Password wurde geändert.";

                                                konnektor.Passwort = newadminpassword;
                                                _dbcontext.Konnektor.Update(konnektor);

                                                await _dbcontext.SaveChangesAsync();
                                            }
                                            else
                                            {
                                                message = cardtermapi.GetReasonPhrase(true);
                                            }
                                        }
                                        else
                                        {
                                            message = cardtermapi.GetReasonPhrase(false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        message = ex.Message;
                                    }
                                }

                                // If the vendorId matches none of the providers, or is null
                                // because no KonnektorProduktInfo row exists, no branch runs.
                                // Message and result then both stay null, and the konnektor is
                                // added through the else branch with a null result and without
                                // setting the error flag.
                                if (message != null)
                                {
                                    // Any vendor-side or exception message marks the whole event
                                    // action as failed.
                                    error = true;
                                    jsnkons.Add(SetKonnektorStatus(konnektor, null, null, message));
                                }
                                else
                                {
                                    jsnkons.Add(SetKonnektorStatus(konnektor, null, result, null));
                                }

                                // Both texts are cleared after the entry is added.
                                message = null;
                                result = null;
                            }
                        }
                            
                    }
                }
            }
            else
            {
                // Uses the Gruppe navigation property if it is loaded and otherwise queries the
                // name by GruppeId. If neither yields a name, it falls back to an empty string, so
                // the texts below still build.
                string gruppe = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe
                    .Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                // This branch is also reached when the group exists but none of its konnektors has
                // LANStatus true, because the query above filters those out.
                string message = "Derzeit sind keine Konnektoren in dieser Gruppe " + gruppe + " enthalten.";
                string result = "Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe " + gruppe + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";

                // The single entry has no konnektor and carries both the hint as result and the
                // message. Setting error makes the empty group count as a failure.
                jsnkons.Add(SetKonnektorStatus(null, null, result, message));
                error = true;
            }

            // Ergebnis auswerten, Event aktualisieren
            JSONEventResult evtResult = SetEventResult(ereignisaktion, ereignisparameters, null, jsnkons, null);

            // The error flag is returned next to the event result, because SetEventResult is not
            // given it here.
            return (evtresult: evtResult, error);
        }
    }
}
