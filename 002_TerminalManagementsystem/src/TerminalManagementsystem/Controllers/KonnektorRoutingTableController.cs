/*
 * Serves a connector's routing table to the browser as JSON: it loads routes through the
 * routing-table service and renders them as an HTML table, and it validates and conflict-checks
 * submitted routes before passing them back to that service. It also answers whether a given
 * network contains the local address this host uses to reach a connector. Each action first loads
 * the current user's granted functions: loading needs "Konnektoren.Read" and the other two actions
 * need "Konnektoren.Change". Failures come back in an errormessage field of the JSON body rather
 * than as an HTTP error status.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.KonnektorRouting;
using TerminalManagementsystem.Data;

namespace TerminalManagementsystem.Controllers
{
    public class KonnektorRoutingTableController : Controller
    {
        private readonly TMSContext _context;
        private readonly IKonnektorRoutingTableService _routingTableService;

        public KonnektorRoutingTableController(
            TMSContext context,
            IKonnektorRoutingTableService routingTableService)
        {
            _context = context;
            _routingTableService = routingTableService;
        }

        /// <summary>
        /// Creates a MasterData over the shared context on every call and returns the function
        /// names granted to the user. The name may be null when the request has no identity.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            TerminalManagementsystem.Data.MasterData md = new TerminalManagementsystem.Data.MasterData(_context);
            return await md.getGrantedFunctionList(user);
        }

        #region HMTL Table

        /// <summary>
        /// Network and next hop are HTML-encoded once and used both in the row's
        /// data-network/data-nexthop attributes and in the cell text. The same canChange flag
        /// controls both the header cell and the per-row button cell, so the columns stay aligned.
        /// An empty list yields a header and an empty tbody.
        /// </summary>
        public string WriteRoutingTable(List<KonnektorRoutingTableEntry> routes, bool canChange)
        {
            string retString = "<table class=\"table table-bordered text-center\">";

            retString += "<thead class=\"table-header sticky-top\">";
            retString += "<tr>";
            retString += "<th>Netzwerk</th><th>Next Hop</th>";
            if (canChange)
            {
                retString += "<th>Aktionen</th>";
            }
            retString += "</tr>";
            retString += "</thead>";

            retString += "<tbody class=\"RoutingTableRows\">";

            foreach (var route in routes)
            {
                string networkHtml = WebUtility.HtmlEncode(route.Network);
                string nextHopHtml = WebUtility.HtmlEncode(route.NextHop);

                retString += $"<tr data-network=\"{networkHtml}\" data-nexthop=\"{nextHopHtml}\">";

                retString += "<td>" + networkHtml + "</td>";
                retString += "<td>" + nextHopHtml + "</td>";

                if (canChange)
                {
                    retString += "<td class=\"text-nowrap text-end\">";
                    retString += "<button type=\"button\" class=\"RoutingTableEdit btn btn-sm btn-outline-secondary edit me-2\" title=\"Route bearbeiten\" style=\"font-size: 1.2em\"><i class=\"fa fa-edit\"></i></button>";
                    retString += "<button type=\"button\" class=\"RoutingTableDelete btn btn-sm btn-outline-danger delete\" title=\"Route löschen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button>";
                    retString += "</td>";
                }

                retString += "</tr>";
            }

            retString += "</tbody>";
            retString += "</table>";

            return retString;
        }

        #endregion

        #region Validierung

        /// <summary>
        /// Returns a message for the first invalid field, or null when both are valid. Any
        /// exception while parsing the network as CIDR counts as invalid. IPAddress.TryParse
        /// accepts both IPv4 and IPv6 next hops.
        /// </summary>
        private static string? ValidateRoute(string network, string nextHop)
        {
            try
            {
                IPNetwork2.Parse(network);
            }
            catch
            {
                return $"Ungültiges CIDR-Format für Netzwerk \"{network}\" (z. B. 10.0.0.0/24).";
            }

            if (!IPAddress.TryParse(nextHop, out _))
                return $"Ungültige IP-Adresse für Next Hop \"{nextHop}\".";

            return null;
        }

        /// <summary>
        /// Compares the parsed prefix length and network address instead of the raw strings. Input
        /// that cannot be parsed is treated as a different network.
        /// </summary>
        private static bool SameNetwork(string first, string second)
        {
            try
            {
                var firstNetwork = IPNetwork2.Parse(first);
                var secondNetwork = IPNetwork2.Parse(second);
                return firstNetwork.Cidr == secondNetwork.Cidr && firstNetwork.Network.Equals(secondNetwork.Network);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks every unordered pair once and returns the message for the first pair that
        /// clashes; a list with fewer than two routes returns null. The duplicate test runs first,
        /// so two identical networks get the duplicate message instead of the overlap message.
        /// </summary>
        private static string? FindConflictingRoutes(List<KonnektorRoutingTableEntry> routes)
        {
            for (int i = 0; i < routes.Count; i++)
            {
                for (int j = i + 1; j < routes.Count; j++)
                {
                    var first = routes[i];
                    var second = routes[j];

                    if (SameNetwork(first.Network, second.Network))
                        return $"Das Netzwerk \"{first.Network}\" ist mehrfach vorhanden. Pro Netzwerk ist nur ein Routing-Eintrag zulässig.";

                    if (Data.Network.CompareSubnets(first.Network, second.Network))
                        return $"Die Netzwerke \"{first.Network}\" und \"{second.Network}\" überschneiden sich.";
                }
            }

            return null;
        }


        /// <summary>
        /// Connecting a UDP socket sends no packet, but it makes the operating system choose a
        /// route and bind a local address, which LocalEndPoint then reports. The socket is
        /// IPv4-only, so an IPv6 or unresolvable target throws and yields null.
        /// </summary>
        private static string? GetOwnIpTowards(string targetIp)
        {
            try
            {
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Connect(targetIp, 65530);
                return (socket.LocalEndPoint as IPEndPoint)?.Address.ToString();
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Funktionsüberprüfung

        /// <summary>
        /// Without change permission the answer is simply false, not an error.
        /// </summary>
        public async Task<JsonResult> IsOwnNetwork(string connectorName, string network)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);

            if (!berechtigungen.Contains("Konnektoren.Change"))
                return Json(new { isOwnNetwork = false });
            
            bool isOwnNetwork = false;
            try
            {
                var konnektor = await _context.Konnektor
                    .FirstOrDefaultAsync(k => k.Bezeichnung == connectorName);

                // A missing connector leaves ownNetwork null, and isOwnNetwork then stays false
                // without calling IsIpInSubnet.
                var ownNetwork = konnektor != null ? GetOwnIpTowards(konnektor.IPAddress) : null;
                isOwnNetwork = ownNetwork != null && Data.Network.IsIpInSubnet(network, ownNetwork);
            }
            catch
            {
                isOwnNetwork = false;
            }

            return Json(new { isOwnNetwork });        
        }
        #endregion

        #region Lade-/Speicherfunktionen

        public async Task<JsonResult> Load(string connectorName)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konnektoren.Read"))
                return Json(new { errormessage = "Keine Berechtigung." });

            // This check runs after the permission check, so an unauthorised caller gets the
            // permission message even when the name is missing.
            if (connectorName == null)
            {
                return Json(new
                {
                    errormessage = "Konnektor Bezeichnung wurde nicht angegeben",
                });
            }

            try
            {
                var routes = await _routingTableService.LoadAsync(connectorName);

                // errormessage is sent explicitly as null so the client can test that one field.
                // Edit and delete buttons appear only for users who also hold change permission.
                return Json(new
                {
                    errormessage = (string?)null,
                    content = WriteRoutingTable(routes, berechtigungen.Contains("Konnektoren.Change")),
                    count = routes.Count,
                });
            }
            catch (Exception ex)
            {
                // Any exception from the service is passed to the client as its message text.
                return Json(new { errormessage = ex.Message });
            }
        }

        public async Task<JsonResult> SubmitRoutes(string connectorName, string routesString)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konnektoren.Change"))
                return Json(new { errormessage = "Keine Berechtigung." });

            List<KonnektorRoutingTableEntry>? routes;
            try
            {
                // Default serializer options are used, so JSON property names must match the
                // entry's property names exactly, including case.
                routes = JsonSerializer.Deserialize<List<KonnektorRoutingTableEntry>>(routesString);
            }
            catch (JsonException)
            {
                return Json(new { errormessage = "Die Routingtabelle konnte nicht gelesen werden." });
            }
            // A JSON literal null deserialises to null; replacing it with an empty list submits an
            // empty table.
            routes ??= new List<KonnektorRoutingTableEntry>(); // erlaubt das Löschen aller Einträge

            // Validation stops at the first invalid route, so nothing is submitted unless every
            // route parses and no two routes conflict.
            foreach (var route in routes)
            {
                var routeError = ValidateRoute(route.Network, route.NextHop);
                if (routeError != null)
                    return Json(new { errormessage = routeError });
            }

            var conflict = FindConflictingRoutes(routes);
            if (conflict != null)
                return Json(new { errormessage = conflict });

            try
            {
                // This point is reached only after all validation has passed, so the service
                // receives a list with well-formed entries and no conflicting pairs.
                await _routingTableService.SubmitAsync(connectorName, routes);
                return Json(new { errormessage = (string?)null, message = "Routingtabelle übernommen." });
            }
            catch (Exception ex)
            {
                return Json(new { errormessage = ex.Message });
            }
        }

        #endregion
    }
}
