/*
 * Checks the TI-VPN state of every LAN-reachable connector in an event action's group and builds
 * one status entry per connector for the event result. Each connector's current TIStatus is
 * compared with its last recorded history to choose a German status text, and an availability
 * figure is computed from its history. When the TI channel is down and the action's parameter (or
 * the event's default) is "true", the method logs in through the vendor-specific connector API and
 * asks it to connect the TI VPN. It returns the assembled event result together with a flag that
 * says whether anything worth reporting was found.
 */
using System.Linq.Expressions;
using RiseConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace BRIRENEX.Controllers;

public partial class MonitoringServiceController : BackgroundService
{
    #region public

    /// <summary>
    /// Returns the event result and an Updated flag; Updated becomes true when the group has no
    /// connectors, when a connector's TI channel is up but its last history entry was false or
    /// missing, or whenever a connector's TI channel is down.
    /// </summary>
    public async Task<(TerminalManagementsystem.Models.JSONEventResult EventResult, bool Updated)> ProveTIStatus(
        TerminalManagementsystem.Data.TMSContext _dbcontext, Ereignisaktion ereignisaktion)
    {
        bool updated = false;
        List<TerminalManagementsystem.Models.JSONKonnektor> jsonKonnektoren = new List<TerminalManagementsystem.Models.JSONKonnektor>();
        // Selects connectors linked to the action's group only if that group's Gruppentyp is
        // "Konnektor", keeps those with LANStatus true, and sorts them by Bezeichnung so the
        // result entries come out in a stable order.
        List<BRIRENEX.Konnektor.Models.Konnektor> konnektoren = await _dbcontext.Konnektor
            .Where(k => _dbcontext.KonnektorGruppe.Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select(g => g.KonnektorId).Contains(k.KonnektorId))
            .Where(k => k.LANStatus == true)
            .OrderBy(k => k.Bezeichnung)
            .ToListAsync();

        // May be null when the event has no parameter row; later code checks for that before
        // reading its default.
        Ereignisparameter ereignisparameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();
        if (konnektoren.Count == 0)
        {
            // Prefers the already loaded group navigation, then queries the name by GruppeId, and
            // falls back to an empty string so the messages never contain "null".
            var gruppenname = ereignisaktion.Gruppe?.Gruppenname
                ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync()
                ?? string.Empty;
            var message1 = $"Derzeit sind keine Konnektoren in dieser Gruppe {gruppenname} enthalten.";
            var message2 = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
            // Adds a single entry with no connector and no connection; the text asking the user to
            // add a connector is passed in the first message slot and the statement that the group
            // is empty in the second.
            jsonKonnektoren.Add(SetKonnektorStatus(null, null, message2, message1));
            updated = true;
        }
        else
        {
            // Histories are loaded once for the whole event action and then filtered per connector
            // inside the loop.
            var histories = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

            int timeout = 30000;
            int t;
            // The stored parameter is read as a string and parsed; if it is not a valid integer,
            // for example "abc", timeout keeps the default 30000, while "15000" would give 15000.
            var p = int.TryParse(await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", timeout.ToString(), timeout.ToString()), out t);
            if (p) { timeout = t; }

            foreach (var konnektor in konnektoren)
            {
                string? message1 = null;
                string? message2 = null;

                // Vendor ID decides which connector API is used below; when no product info
                // exists, none of the vendor branches match and no connection attempt is made.
                var istKonnektorProduktInfo = await _dbcontext.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();

                // Set TI VPN Status with latest Availability
                var konnektorHistories = GetKonnektorFilteredHistories(histories, konnektor);
                // Most recent history entry for this connector; its TIStatus is the previous state
                // that the current state is compared against.
                var konnektorHistory = GetKonnektorLastHistory(histories, konnektor);
                var tiStatus = konnektorHistory?.Verbindungsstatus?.TIStatus;

                // Availability is computed over this connector's filtered histories, counting
                // entries whose TIStatus is false, together with the connector's current TIStatus.
                var count = CalculateAvailability(konnektorHistories, k => !k.Verbindungsstatus.TIStatus.Value, konnektor.TIStatus);
                TerminalManagementsystem.Models.JSONKonnektorConnectionStatus? connection = null;

                if (konnektor.TIStatus)
                {
                    // Current state is up but the previous state was down or never recorded, so
                    // this counts as a newly established channel and marks the result as updated.
                    if (tiStatus is false or null)
                    {
                        message2 = $"Der TI-VPN-Kanal wurde aufgebaut.";
                        updated = true;
                    }
                    else
                    {
                        message2 = $"Konnektor ist über den TI-VPN-Kanal verbunden.";
                    }
                }
                else
                {
                    if (tiStatus is true)
                    {
                        message2 = $"Der TI-VPN-Kanal wurde abgebaut.";
                    }
                    else if (tiStatus is false)
                    {
                        message2 = $"Konnektor ist nicht über den TI-VPN-Kanal verbunden.";
                    }
                    else
                    {
                        message2 = $"Es wurde bisher keine Verbindung über den TI-VPN-Kanal festgestellt.";
                    }
                    // Every connector whose TI channel is down marks the result as updated,
                    // whatever its previous state was.
                    updated = true;
                }

                var useGivenConnection = false;
                // The action's own Parameterwert takes precedence over the event's
                // Parameterdefault; only a case-insensitive "true" enables the connection attempt,
                // and any other value leaves it off.
                if (ereignisaktion.Parameterwert != null)
                {
                    useGivenConnection = ereignisaktion.Parameterwert?.ToLower() == "true";
                }
                else if (ereignisparameter != null)
                {
                    useGivenConnection = ereignisparameter.Parameterdefault?.ToLower() == "true";
                }

                // A reconnection is only attempted for connectors whose TI channel is down and
                // only when the parameter resolved to true.
                if (!konnektor.TIStatus && useGivenConnection)
                {
                    // Benutzer
                    var Benutzer = konnektor.Benutzer;
                    // Without a user name no login is possible, so an entry is added right away
                    // and continue skips the final add at the end of the loop, which keeps each
                    // connector to exactly one entry.
                    if (Benutzer == null)
                    {
                        message1 = $"Benutzer im Konnektor wurde nicht gesetzt.";
                        connection = new()
                        {
                            TIStatus = konnektor.TIStatus,
                            TIStatusAvailability = count,
                            TITimestamp = konnektor.TITimestamp
                        };
                        jsonKonnektoren.Add(SetKonnektorStatus(konnektor, connection, message1, message2));
                        continue;
                    }

                    // Passwort
                    var Passwort = konnektor.Passwort;
                    // Same early exit as for the missing user: one entry with the reason, then the
                    // next connector.
                    if (Passwort == null)
                    {
                        message1 = $"Passwort im Konnektor wurde nicht gesetzt.";
                        connection = new()
                        {
                            TIStatus = konnektor.TIStatus,
                            TIStatusAvailability = count,
                            TITimestamp = konnektor.TITimestamp
                        };
                        jsonKonnektoren.Add(SetKonnektorStatus(konnektor, connection, message1, message2));
                        continue;
                    }

                    // Dispatches on the vendor ID; Secunet and eHex share the Secunet client, and
                    // each branch turns login failure, connect failure or an exception into
                    // message1.
                    if (istKonnektorProduktInfo == KonnektorProvider.getProviderIdRise())
                    {
                        try
                        {
                            var capiClientRise = new CAPIBibliothekRise(konnektor.IPAddress, null);
                            capiClientRise.CreateClient(timeout);
                            var isLoggedIn = await capiClientRise.Login(Benutzer, Passwort);
                            if (isLoggedIn)
                            {
                                var connectedVpn = new RiseConnector.APIModel.CAPIJsonRiseVPNConnect()
                                {
                                    targetVpn = "TI",
                                    requestedAction = "CONNECT"
                                };
                                // On success the status text is replaced with a note that the
                                // connection was started; the current TIStatus used in the entry
                                // is not changed by this call.
                                var success = await capiClientRise.ConnectVPN(connectedVpn);
                                if (success)
                                {
                                    message2 = $"TI-Verbindungsaufnahme wurde initiiert.";
                                }
                                else
                                {
                                    // The argument passed to the reason-phrase call differs
                                    // between a failed connect (true) and a failed login (false).
                                    message1 = capiClientRise.getReasonPhrase(true);
                                }
                            }
                            else
                            {
                                message1 = capiClientRise.getReasonPhrase(false);
                            }
                            capiClientRise = null;
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception from client creation, login or connect is reported
                            // through its message instead of stopping the loop for the other
                            // connectors.
                            message1 = ex.Message;
                        }
                    }
                    else if (istKonnektorProduktInfo == KonnektorProvider.getProviderIdSecunet() || istKonnektorProduktInfo == KonnektorProvider.getProviderIdeHex())
                    {
                        try
                        {
                            var capiClientSecunet = new CAPIBibliothekSecunet(konnektor.IPAddress, null);
                            capiClientSecunet.CreateClient(timeout);
                            var isLoggedIn = await capiClientSecunet.BenutzerAnmelden(Benutzer, Passwort);
                            if (isLoggedIn)
                            {
                                var success = await capiClientSecunet.ConnectVPN("TI");
                                if (success)
                                {
                                    message2 = $"TI-Verbindungsaufnahme wurde initiiert.";
                                }
                                else
                                {
                                    message1 = capiClientSecunet.GetReasonPhrase(true);
                                }
                            }
                            else
                            {
                                message1 = capiClientSecunet.GetReasonPhrase(false);
                            }
                            capiClientSecunet = null;
                        }
                        catch (System.Exception ex)
                        {
                            message1 = ex.Message;
                        }
                    }
                    else if (istKonnektorProduktInfo == KonnektorProvider.getProviderIdKoCo())
                    {
                        try
                        {
                            var capiClientKoCo = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(konnektor.IPAddress, null);
                            capiClientKoCo.CreateClient(timeout);
                            var isLoggedIn = await capiClientKoCo.Login(Benutzer, Passwort);
                            if (isLoggedIn)
                            {
                                // For this vendor, only a successful connect and a failed login
                                // set a message.
                                var success = await capiClientKoCo.ConnectVPN("connectTI");
                                if (success)
                                {
                                    message2 = $"TI-Verbindungsaufnahme wurde initiiert.";
                                }                            
                            }
                            else
                            {
                                message1 = capiClientKoCo.GetReasonPhrase(false);
                            }
                            capiClientKoCo = null;
                        }
                        catch (System.Exception ex)
                        {
                            message1 = ex.Message;
                        }
                    }
                }

                // Built from the stored connector values only, so a connect request started above
                // does not turn TIStatus to true in this run's entry.
                connection = new()
                {
                    TIStatus = konnektor.TIStatus,
                    TIStatusAvailability = count,
                    TITimestamp = konnektor.TITimestamp
                };
                // Connected connectors report only the status text; disconnected ones report the
                // error or credential text first and the status text second.
                if (connection.TIStatus == true)
                    jsonKonnektoren.Add(SetKonnektorStatus(konnektor, connection, message2, null));
                else
                    jsonKonnektoren.Add(SetKonnektorStatus(konnektor, connection, message1, message2));
            }
        }

        // All collected entries, including the single group-empty entry, go into one event result
        // built with the action and its event parameter.
        var result = SetEventResult(ereignisaktion, ereignisparameter, null, jsonKonnektoren, null);

        return (result, updated);
    }

    #endregion
}
