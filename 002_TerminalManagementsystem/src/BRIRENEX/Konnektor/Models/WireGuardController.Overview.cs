/*
 * Serves two JSON read endpoints that look up a WireGuard configuration by its Name and then list
 * the WireGuardKartenterminal rows linked to it by WireguardConfigurationId. Overview returns one
 * page of id and address pairs plus a total count for paging. Names returns every id and name pair
 * with a success flag. Both query _context without change tracking.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BRIRENEX.Konnektor.Models
{
    public partial class WireGuardController : Controller
    {
        /// <summary>
        /// skip and take go straight to Skip and Take, so skip 20 with take 10 yields the 21st to
        /// 30th terminals in id order.
        /// </summary>
        public async Task<IActionResult> Overview(string configName, int skip, int take)
        {
            WireguardConfiguration server = await _context.WireguardConfiguration
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Name == configName);

            // An unknown name gives an empty page with total 0, the same shape as a configuration
            // that has no terminals.
            if (server == null)
            {
                return Json(new
                {
                    items = Array.Empty<object>(),
                    total = 0
                });
            }

            // The count runs as its own query so total covers all matching terminals, not just the
            // returned page.
            var total = await _context.WireGuardKartenterminal
                .AsNoTracking()
                .CountAsync(x => x.WireguardConfigurationId == server.WireguardConfigurationId);

            var configurations = await _context.WireGuardKartenterminal
                .AsNoTracking()
                .Where(x => x.WireguardConfigurationId == server.WireguardConfigurationId)
                .OrderBy(x => x.WireGuardKartenterminalId)
                .Skip(skip)
                .Take(take)
                .Select(x => new { id = x.WireGuardKartenterminalId, ip = x.Details.Address })
                .ToListAsync();

            return Json(new
            {
                items = configurations,
                total = total
            });
        }

        public async Task<IActionResult> Names(string configName)
        {
            // Unlike Overview, a blank or unknown name returns success false with a message.
            if (string.IsNullOrWhiteSpace(configName))
            {
                return Json(new
                {
                    success = false,
                    errormessage = "Kein Konfigurationsname übergeben."
                });
            }

            WireguardConfiguration server = await _context.WireguardConfiguration
                .AsNoTracking()
                .FirstOrDefaultAsync(w => w.Name == configName);

            if (server == null)
            {
                return Json(new
                {
                    success = false,
                    errormessage = $"Die Konfiguration '{configName}' wurde nicht gefunden."
                });
            }

            // No paging here: all linked terminals are returned in one list.
            var configurations = await _context.WireGuardKartenterminal
                .AsNoTracking()
                .Where(c => c.WireguardConfigurationId == server.WireguardConfigurationId)
                .OrderBy(c => c.WireGuardKartenterminalId)
                .Select(c => new { id = c.WireGuardKartenterminalId, name = c.Name })
                .ToListAsync();

            return Json(new
            {
                success = true,
                clients = configurations
            });
        }
    }
}
