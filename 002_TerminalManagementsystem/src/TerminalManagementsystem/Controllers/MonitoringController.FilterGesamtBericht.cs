/*
 * Accepts the posted report filter form and answers with a redirect to the GesamtBericht action,
 * passing every filter value along.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using BRIRENEX.Konnektor.Services;
using QRCoder;
using System.Collections.Generic;
using System.Resources;
using Microsoft.AspNetCore.Http.Features;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        /// <summary>
        /// Only POST reaches this action, and it always answers with a redirect rather than a view.
        /// </summary>
        [HttpPost]
        public IActionResult FilterGesamtBericht(string Mandant, string Ereignis, string ShowNOK, string ShowAktiv, string Gruppe, List<int> markierteEreignisaktionen)
        {
            // Each property name of the anonymous object becomes a route or query key, so renaming
            // one breaks the hand-off to GesamtBericht.
            return RedirectToAction("GesamtBericht", new { Mandant = Mandant, Ereignis = Ereignis, ShowNOK = ShowNOK, ShowAktiv=ShowAktiv, Gruppe = Gruppe, markierteEreignisaktionen = markierteEreignisaktionen });
        }
    }
}
