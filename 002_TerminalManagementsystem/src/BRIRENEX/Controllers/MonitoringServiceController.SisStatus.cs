/*
 * Checks the SIS VPN state of every LAN-reachable Konnektor in an event action's group and builds
 * a status message for each by comparing its current SISStatus with the last history entry. When
 * the VPN is down and the action allows it, the code logs in through the vendor's API client and
 * asks the Konnektor to connect the SIS VPN. Per-Konnektor entries collect in one list that is
 * wrapped by SetEventResult. The boolean returned with it is set for an empty group, for a change
 * to connected, and for any Konnektor that is not connected.
 */
using Azure;
using Azure.Identity;
using KoCoConnector.CAPIControllers;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;

using MimeKit.Text;
using MimeKit.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualBasic;
using RiseConnector;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using System.Collections.Immutable;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Mail;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using TerminalManagementsystem;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;


namespace BRIRENEX.Controllers
{
    //Monitoring-Dienst im Hintergrund

    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Returns the event result plus a flag that is true whenever something should be reported.
        /// A Konnektor that stays disconnected also sets the flag, not only a real change.
        /// </summary>
        private async Task<(JSONEventResult, bool)> ProveSISStatus(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool blnStatusChanged = false;
            List<JSONKonnektor> lstKonnektoren = new List<JSONKonnektor>();

            // Takes only Konnektoren linked through KonnektorGruppe to the action's group, and
            // only when that group's Gruppentyp is "Konnektor". Konnektoren with LANStatus false
            // are left out completely, so they get no entry and no connect attempt. Results are
            // sorted by Bezeichnung.
            List<BRIRENEX.Konnektor.Models.Konnektor> apiKonnektoren = await _dbcontext.Konnektor.Where(k => _dbcontext.KonnektorGruppe.Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select(g => g.KonnektorId).Contains(k.KonnektorId)).Where(k => k.LANStatus == true).OrderBy(k => k.Bezeichnung).ToListAsync();
            // May be null. It serves as the fallback for the connect switch below and is also
            // passed to SetEventResult.
            Ereignisparameter? ereignisparameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();

            if (apiKonnektoren.Count == 0)
            {
                // Uses the loaded navigation property if present, otherwise queries the name, and
                // ends with an empty string so the messages never contain null.
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;

                string strWarning = "Derzeit sind keine Konnektoren in dieser Gruppe " + gruppenname + " enthalten.";
                string strResult = "Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe " + gruppenname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // A single entry with no Konnektor and no connection status carries the hint that
                // the group is empty.
                lstKonnektoren.Add(SetKonnektorStatus(null, null, strResult, strWarning));
                blnStatusChanged = true;
            }
            else
            {
                //Timeout Wert laden
                int timeout = 30000;
                // The default is passed as the text "30000". If the stored value is not an
                // integer, for example "abc", TryParse fails and 30000 is kept.
                string strTimeout = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", timeout.ToString(), timeout.ToString());

                if (int.TryParse(strTimeout, out int _timeout))
                {
                    timeout = _timeout;
                }

                //Zuletzt aufgebaute History zu der ereignisaktion laden
                List<Ereignishistorie> lstLastHistories = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

                foreach (BRIRENEX.Konnektor.Models.Konnektor konnektor in apiKonnektoren)
                {
                    string? username = null;
                    string? password = null;
                    // If no product info row exists this is null, no provider branch below
                    // matches, and no connect request is sent.
                    string providervendorid = await _dbcontext.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();

                    //von der Ereignisaktion erstellte Historie des Konnektor laden
                    List<JSONKonnektor> lstFilteredHistories = GetKonnektorFilteredHistories(lstLastHistories, konnektor);

                    //letzte Ereignishistorie, die durch die Runtime erstellt worden ist
                    JSONKonnektor? lastKonnektorHistory = GetKonnektorLastHistory(lstLastHistories, konnektor);

                    // Null when there is no earlier history for this Konnektor or its entry has no
                    // Verbindungsstatus. Null is treated like "never seen connected".
                    bool? oldStatus = lastKonnektorHistory?.Verbindungsstatus?.SISStatus;

                    string? strConnectionStatusResult = null;
                    string strConnectionStatus = string.Empty;
                    JSONKonnektorConnectionStatus? jsonKonnektorConnectionStatus = null;

                    // The predicate marks history entries in which SIS was down.
                    // CalculateAvailability combines those entries with the current SISStatus.
                    int? sisStatusAvailability = CalculateAvailability(lstFilteredHistories, k => !k.Verbindungsstatus.SISStatus.Value, konnektor.SISStatus);

                    if (konnektor.SISStatus)
                    {

                        //hat sich der Status geändert, d.h. der Konnektor ist verbunden
                        if (oldStatus == false || oldStatus == null)
                        {
                            strConnectionStatus = "Der SIS-VPN-Kanal wurde aufgebaut.";
                            blnStatusChanged = true;
                        }
                        else
                        {
                            strConnectionStatus = "Konnektor ist über den SIS-VPN-Kanal verbunden.";
                        }
                    }
                    else
                    {
                        //hat sich der Status geändert, d.h. der Konnektor ist nicht verbunden
                        if (oldStatus == true)
                        {
                            strConnectionStatus = "Der SIS-VPN-Kanal wurde abgebaut.";
                        }
                        else if (oldStatus == false)
                        {
                            strConnectionStatus = "Konnektor ist nicht über den SIS-VPN-Kanal verbunden.";
                        }
                        else
                        {
                            strConnectionStatus = "Es wurde bisher keine Verbindung über den SIS-VPN-Kanal festgestellt.";
                        }
                        // Set for every disconnected Konnektor, whichever message was chosen, so a
                        // lasting outage is reported on every run.
                        blnStatusChanged = true;
                    }

                    //Überprüfen, ob der VPN-Kanal aufgebaut werden soll oder nicht
                    bool blnConnectVPN = true;

                    // The action's own Parameterwert overrides the event default. Only "true", in
                    // any letter case, enables connecting, so an empty or other value disables it.
                    // If both are null the switch stays true.
                    if (ereignisaktion.Parameterwert != null)
                    {
                        blnConnectVPN = ereignisaktion.Parameterwert?.ToLower() == "true";
                    }
                    else if (ereignisparameter != null)
                    {
                        blnConnectVPN = ereignisparameter.Parameterdefault?.ToLower() == "true";
                    }

                    // A connect attempt is made only for a Konnektor that is currently down and
                    // only when connecting is enabled.
                    if (!konnektor.SISStatus && blnConnectVPN)
                    {
                        username = konnektor.Benutzer;
                        if (username == null)
                        {
                            strConnectionStatusResult = "Benutzer im Konnektor nicht gesetzt";
                            jsonKonnektorConnectionStatus = new JSONKonnektorConnectionStatus()
                            {
                                SISStatus = konnektor.SISStatus,
                                SISStatusAvailability = sisStatusAvailability,
                                SISTimestamp = konnektor.SISTimestamp
                            };
                            // On missing credentials the entry is added here and continue skips
                            // both the provider call and the common entry building at the end of
                            // the loop. This prevents a second entry for the same Konnektor.
                            lstKonnektoren.Add(SetKonnektorStatus(konnektor, jsonKonnektorConnectionStatus, strConnectionStatusResult, strConnectionStatus));
                            continue;
                        }
                        password = konnektor.Passwort;
                        if (password == null)
                        {
                            strConnectionStatusResult = "Passwort im Konnektor nicht gesetzt";
                            jsonKonnektorConnectionStatus = new JSONKonnektorConnectionStatus()
                            {
                                SISStatus = konnektor.SISStatus,
                                SISStatusAvailability = sisStatusAvailability,
                                SISTimestamp = konnektor.SISTimestamp
                            };
                            lstKonnektoren.Add(SetKonnektorStatus(konnektor, jsonKonnektorConnectionStatus, strConnectionStatusResult, strConnectionStatus));
                            continue;
                        }

                        // The ProductVendorID chooses the client library. Each client is created
                        // with the Konnektor's IP address and gets the loaded timeout before
                        // login.
                        if (providervendorid == KonnektorProvider.getProviderIdRise())
                        {
                            //RISE-Provider
                            try
                            {
                                CAPIBibliothekRise rise = new CAPIBibliothekRise(konnektor.IPAddress);

                                rise.CreateClient(timeout);
                                bool loginResult = await rise.Login(username, password);
                                if (loginResult)
                                {
                                    RiseConnector.APIModel.CAPIJsonRiseVPNConnect request = new RiseConnector.APIModel.CAPIJsonRiseVPNConnect()
                                    {
                                        targetVpn = "SIS",
                                        requestedAction = "CONNECT"
                                    };
                                    // The RISE client takes a request object that names the target
                                    // VPN "SIS" and the action "CONNECT".
                                    bool connectVPNResult = await rise.ConnectVPN(request);
                                    if (connectVPNResult == true)
                                    {
                                        // On success the transition message is replaced and
                                        // strConnectionStatusResult stays null, so the entry shows
                                        // no error.
                                        strConnectionStatus = "SIS-Verbindungsaufnahme wurde initiiert.";
                                    }
                                    else
                                    {
                                        // The client's reason phrase becomes the result text for a
                                        // failed connect; the login failure below uses the same
                                        // call with false.
                                        strConnectionStatusResult = rise.getReasonPhrase(true);
                                    }
                                }
                                else
                                {
                                    strConnectionStatusResult = rise.getReasonPhrase(false);
                                }

                                rise = null;
                            }
                            catch (Exception ex)
                            {
                                // Exceptions are caught for each Konnektor, so one unreachable
                                // device does not stop the loop for the rest of the group.
                                strConnectionStatusResult = ex.Message;
                            }

                        }
                        else if (providervendorid == KonnektorProvider.getProviderIdSecunet() || providervendorid == KonnektorProvider.getProviderIdeHex())
                        {
                            //Secunet-Provider
                            try
                            {
                                CAPIBibliothekSecunet secunet = new CAPIBibliothekSecunet(konnektor.IPAddress);

                                secunet.CreateClient(timeout);
                                bool loginResult = await secunet.BenutzerAnmelden(username!, password, null);
                                if (loginResult)
                                {
                                    // Secunet names the target VPN as a plain string.
                                    bool connectVPNResult = await secunet.ConnectVPN("SIS");
                                    if (connectVPNResult == true)
                                    {
                                        strConnectionStatus = "SIS-Verbindungsaufnahme wurde initiiert.";
                                    }
                                    else
                                    {
                                        strConnectionStatusResult = secunet.GetReasonPhrase(true);
                                    }
                                }
                                else
                                {
                                    strConnectionStatusResult = secunet.GetReasonPhrase(false);
                                }

                                secunet = null;
                            }
                            catch (Exception ex)
                            {
                                strConnectionStatusResult = ex.Message;
                            }

                        }
                        else if (providervendorid == KonnektorProvider.getProviderIdKoCo())
                        {
                            //Kocobox-Provider
                            try
                            {
                                CAPIBibliothekKoCo kocobox = new CAPIBibliothekKoCo(konnektor.IPAddress);

                                kocobox.CreateClient(timeout);
                                bool loginResult = await kocobox.Login(username, password);
                                if (loginResult)
                                {
                                    // KoCo uses the command name "connectSIS". A failed connect
                                    // has no else branch, so the result stays null and only the
                                    // earlier status message is shown.
                                    bool connectVPNResult = await kocobox.ConnectVPN("connectSIS");
                                    if (connectVPNResult == true)
                                    {
                                        strConnectionStatus = "SIS-Verbindungsaufnahme wurde initiiert.";
                                    }
                                }
                                else
                                {
                                    strConnectionStatusResult = kocobox.GetReasonPhrase(false);
                                }

                                kocobox = null;
                            }
                            catch (Exception ex)
                            {
                                // The exception message is stored as the result text, as in the
                                // other provider branches.
                                strConnectionStatusResult = ex.Message;
                            }

                        }
                    }

                    // Built from the SISStatus and SISTimestamp read from the database before any
                    // connect attempt. A connect request started in this run therefore does not
                    // change the reported state; it shows up only on a later check.
                    jsonKonnektorConnectionStatus = new JSONKonnektorConnectionStatus()
                    {
                        SISStatus = konnektor.SISStatus,
                        SISStatusAvailability = sisStatusAvailability,
                        SISTimestamp = konnektor.SISTimestamp
                    };

                    // A connected Konnektor gets its status message as the result with no warning.
                    // Otherwise the error text, or null, is the result and the status message goes
                    // in the warning position.
                    if (jsonKonnektorConnectionStatus.SISStatus == true)
                    {
                        lstKonnektoren.Add(SetKonnektorStatus(konnektor, jsonKonnektorConnectionStatus, strConnectionStatus, null));
                    }
                    else
                    {
                        lstKonnektoren.Add(SetKonnektorStatus(konnektor, jsonKonnektorConnectionStatus, strConnectionStatusResult, strConnectionStatus));
                    }
                }
            }

            // All collected entries, including a single empty-group entry, go into one event
            // result together with the action and its parameter.
            JSONEventResult ereignisResult = SetEventResult(ereignisaktion, ereignisparameter, null, lstKonnektoren, null);

            return (ereignisResult, blnStatusChanged);
        }
    }
}
