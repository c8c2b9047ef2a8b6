/*
 * Builds the signed-in start page. It gathers per-tenant counts of card terminals, subnets,
 * boarding entries, groups, event reports, scripts, connector resources and managed cards into one
 * Dashboard model, then adds license status, proxy and WireGuard figures and renders the view.
 * Tenant scope comes from the "mids" claim, checked by GrantedMandantIds against existing Mandant
 * rows. Function rights come from MasterData through getBerechtigungen, and
 * GetGrantedDashboardSequence turns them, together with the connector package license, into the
 * list of visible panels. The per-user panel order lives in DashboardOrder: ChangeDashboardOrder
 * and RemoveDashboard write it, and Index reads or resets it. Information only reads contact and
 * opening-hours sections from configuration.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// The class has no [Authorize] of its own: Index, Logout, ChangeDashboardOrder and
    /// RemoveDashboard carry the attribute, while Information and Error do not.
    /// </summary>
    public class HomeController : Controller
    {
        /// <summary>
        /// The injected context is shared by every action and helper call of this controller
        /// instance; entities loaded through it, such as the DashboardOrder row, are saved by the
        /// same action's SaveChangesAsync.
        /// </summary>
        private readonly TerminalManagementsystem.Data.TMSContext _context;
        /// <summary>
        /// Used for the package-license checks and for the contact sections that Information reads.
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Master list and default order of the dashboard panels. Every filter, stored order and
        /// removal compares these strings exactly, so the values posted by the view and kept in
        /// DashboardOrder.Order must match them character for character.
        /// </summary>
        private List<string> _dashboardsequence = new List<string>() { "KONNEKTOREN", "KONNEKTOR RESSOURCEN", "KONNEKTORGRUPPEN", "VERWALTETE KARTEN", "BOARDING", "KARTENTERMINALS", "KARTENTERMINALGRUPPEN", "KARTENTERMINAL HISTORIE", "KONFIGURATION", "MONITORING", "WIREGUARD", "KARTENTERMINAL PROXY" };

        public HomeController(TerminalManagementsystem.Data.TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Liefert die Darstellung der Dashboard-Sequenz abhängig von den gesetzten Berechtigungen
        /// </summary>
        /// <param name="berechtigungen">Liste der Benutzerberechtigungen</param>
        /// <returns>Dashboard-Sequenz</returns>
        private async Task<List<string>> GetGrantedDashboardSequence(List<string> berechtigungen)
        {
            // Filters a new list built from the master list, so the removals below change only
            // this result.
            List<string> dashboard = new List<string>(_dashboardsequence);

            // Only the second value of the returned pair is used here; an inactive connector
            // package hides the connector panels whatever rights the user has.
            var (anzahl, aktiv) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration,_context,"Konnektor");
            // Missing Konnektoren.Read or an inactive package removes all four connector-related
            // panels at once, including the managed cards.
            if (!berechtigungen.Contains("Konnektoren.Read") || aktiv == 0)
            {
                dashboard.Remove("KONNEKTOREN");
                dashboard.Remove("KONNEKTOR RESSOURCEN");
                dashboard.Remove("KONNEKTORGRUPPEN");
                dashboard.Remove("VERWALTETE KARTEN");
            }
            else if (!berechtigungen.Contains("Karten.Read") || aktiv == 0)
            {
                // Managed cards also need Karten.Read; a user with Konnektoren.Read but without
                // Karten.Read keeps the other three connector panels and loses only this one.
                dashboard.Remove("VERWALTETE KARTEN");
            }

            if (!berechtigungen.Contains("Boarding.Read"))
            {
                dashboard.Remove("BOARDING");
            }

            // Kartenterminals.Read governs three panels: the terminals, their history and, in the
            // next check, the terminal groups.
            if (!berechtigungen.Contains("Kartenterminals.Read"))
            {
                dashboard.Remove("KARTENTERMINALS");
                dashboard.Remove("KARTENTERMINAL HISTORIE");
            }

            if (!berechtigungen.Contains("Kartenterminals.Read"))
            {
                dashboard.Remove("KARTENTERMINALGRUPPEN");
            }

            // The configuration panel needs both Read and Create; either right alone hides it.
            if (!berechtigungen.Contains("Konfiguration.Read") || !berechtigungen.Contains("Konfiguration.Create"))
            {
                dashboard.Remove("KONFIGURATION");
            }

            // One right, Verbindung.Read, governs both the WireGuard and the proxy panels.
            if (!berechtigungen.Contains("Verbindung.Read"))
            {
                dashboard.Remove("WIREGUARD");
                dashboard.Remove("KARTENTERMINAL PROXY");
            }

            if (!berechtigungen.Contains("Monitoring.Read"))
            {
                dashboard.Remove("MONITORING");
            }

            // The result keeps master order. For example, rights of only Boarding.Read and
            // Monitoring.Read, with an active package, give ["MONITORING", "BOARDING"], because
            // MONITORING comes first in the master list.
            return dashboard;
        }

        ///<summary>
        ///Ruft die Dachbardansicht in Abhängigkeit von den Benutzerrechten auf.
        /// </summary>
        [Authorize]
        public async Task<IActionResult> Index([FromRoute]string id)
        {
            // Filled only inside the tenant branch, from the sorted subnets, and used to select
            // the boarding rows.
            List<int> subnetIds;
            List<string> grantedFunctions = new List<string>();
            // Created up front because the license, proxy and WireGuard sections after the tenant
            // branch fill this same object, even when the tenant statistics are skipped.
            Dashboard dash = new Dashboard();

            // Unauthenticated requests skip every statistic below; later sections still run on the
            // empty model.
            if (this.User.Identity.IsAuthenticated)
            {
                grantedFunctions = await getBerechtigungen(this.User?.Identity?.Name);

                List<int> mandantIds;

                // When the claim holds no existing tenant, the whole statistics block is skipped
                // and the model keeps its default values.
                mandantIds = await GrantedMandantIds();

                if (mandantIds.Any())
                {
                    // Full tenant entities are loaded because the event-report filter below
                    // compares entities rather than IDs, and their names are shown as the
                    // permitted tenants.
                    var mandanten = await _context.Mandant
        .Where(m => mandantIds.Contains(m.MandantId))
        .ToListAsync();

                    int gesamteAnzahlKartenterminalGruppen = await _context.KartenterminalGruppe.CountAsync();
                    // Only assignments whose terminal belongs to a permitted tenant are kept;
                    // Gruppe is included because its name is read in memory for the group counts.
                    var kartenterminalgruppen = await _context.KartenterminalGruppe
                    .Include(g => g.Kartenterminal)
                    .Include(g => g.Gruppe)
                    .Where(g => mandantIds.Contains(g.Kartenterminal.MandantId)).ToListAsync();
                    // Connector group assignments are loaded without a tenant filter; Gruppe is
                    // included for the name-based grouping further down.
                    var konnektorgruppen = await _context.KonnektorGruppe
                    .Include(g => g.Konnektor)
                    .Include(g => g.Gruppe)
                    .ToListAsync();
                    // Mandant is included because the per-tenant grouping and the tenant names in
                    // MandantenDetails read it in memory.
                    var kartenterminals = await _context.Kartenterminal
                    .Include(m => m.Mandant)
                    .Where(e => mandantIds.Contains(e.MandantId))
                    .ToListAsync();
                    var subnets = await _context.Subnet.Where(e => mandantIds.Contains(e.MandantId)).ToListAsync();

                    // Sorting with IPComparer makes SubnetzUebersicht follow address order, since
                    // GroupJoin keeps the order of the outer sequence.
                    subnets = subnets.OrderBy(s => s.CIDR, new IPComparer()).ToList();

                    subnetIds = subnets.Select(s => s.SubnetId).ToList();

                    dash.AnzahlDerSubnets = subnets.Count();

                    // Boarding rows are restricted to the subnets of the permitted tenants, so all
                    // boarding figures below are tenant-scoped.
                    var boarding = await _context.Boarding.Where(b => subnetIds.Contains(b.SubnetId)).ToListAsync();

                    // A terminal counts as connected when FirstOnline is later than
                    // FirstNotOnline. For example, 10:05 against 10:00 is connected; equal
                    // timestamps count as not connected. The two counts together always cover
                    // every boarding row.
                    dash.AnzVerbundenerKTsImBoarding = boarding.Count(b => b.FirstOnline > b.FirstNotOnline);
                    dash.AnzNichtVerbundenerKTsImBoarding = boarding.Count(b => b.FirstOnline <= b.FirstNotOnline);

                    // Imported and not-imported counts also split every boarding row into two
                    // groups.
                    dash.AnzahlKTsNichtImportierter = boarding.Count(b => b.AlreadyImported == false);
                    dash.AnzahlKTsImportierter = boarding.Count(b => b.AlreadyImported == true);

                    dash.GesamtanzahlKTs = kartenterminals.Count();

                    // Stays null when the tenants have no terminals; the history block checks for
                    // this before it queries.
                    List<int> kt_ids = null;

                    if (kartenterminals.Any())
                    {
                        kt_ids = kartenterminals.Select(k => k.KartenterminalId).ToList();

                        var infotags = await _context.AdditionalInfo.Where(e => kt_ids.Contains(e.KartenterminalId)).ToListAsync();

                        if (infotags.Any())
                        {
                            // Counts info rows per subject, not distinct terminals, so one
                            // terminal with two rows of the same subject adds 2 to that subject.
                            var departmentCounts = infotags
                            .GroupBy(info => info.subject)
                            .Select(z => new
                            {
                                Subject = z.Key,
                                AnzahlDerKartenterminals = z.Select(x => x.KartenterminalId).Count(),
                            }).ToList();

                            var departmentCountsDictionary = departmentCounts.ToDictionary(key => key.Subject, value => value.AnzahlDerKartenterminals);

                            // Sorted by subject before it is turned back into the dictionary the
                            // view receives.
                            dash.ZustatzInfosUebersicht = departmentCountsDictionary.OrderBy(a => a.Key).ToDictionary();
                        }
                    }

                    // A missing manufacturer is mapped to "Unbekannt" before grouping, so the
                    // dictionary never gets a null key.
                    dash.herstellerCounts = boarding.Select
                    (kt => kt.Hersteller != null ? kt.Hersteller : "Unbekannt")
                    .GroupBy(hersteller => hersteller)
                    .Select(k => new { Hersteller = k.Key, AnzahlKartenterminals = k.Count() })
                    .ToDictionary(x => x.Hersteller, x => x.AnzahlKartenterminals)
                    .OrderBy(x => x.Key)
                    .ToDictionary();

                    // GroupJoin yields one entry per subnet, even for a subnet with no boarding
                    // rows, which then shows 0 online and 0 offline. Online and offline use the
                    // same FirstOnline/FirstNotOnline rule as the totals above.
                    dash.SubnetzUebersicht = subnets
                        .GroupJoin
                        (
                        boarding,
                        subnet => subnet.SubnetId,
                        kt => kt.SubnetId, (subnet, subnetGroup) => new subnetSpec
                        {
                            subnet = subnet.CIDR,
                            mandant = subnet.Mandant?.Mandantenname,
                            anzKtsOnline = subnetGroup.Where
                            (k => DateTime.Compare(k.FirstOnline, k.FirstNotOnline) > 0)
                            .Count(),
                            anzKtsOffline = subnetGroup.Where
                            (k => DateTime.Compare(k.FirstOnline, k.FirstNotOnline) <= 0)
                            .Count()
                        }
                        ).ToList();

                    // Names of the permitted tenants, in the order the database returned them.
                    dash.BerechtigteMandanten = mandanten.Select(m => m.Mandantenname).ToList();

                    // Groups by the included Mandant entity, then sorts by tenant name. For
                    // example, three terminals of tenant A and one of tenant B give {A: 3, B: 1}.
                    dash.MandantenDetails = kartenterminals
                    .GroupBy(m => m.Mandant)
                    .Select(mandant => new
                    {
                        Mandant = mandant.Key.Mandantenname,
                        AnzKartenterminals = mandant.Count(),
                    })
                    .ToDictionary(m => m.Mandant, m => m.AnzKartenterminals)
                    .OrderBy(m => m.Key).ToDictionary();

                    // Counts connector assignments per group name across all connectors. A
                    // connector in two groups counts once in each group.
                    var uebergruppen = konnektorgruppen
                    .Select(kg => kg.Gruppe.Gruppenname)
                    .GroupBy(gruppe => gruppe)
                    .Select(gruppe => new { Gruppenname = gruppe.Key, AnzahlKonnektoren = gruppe.Count() })
                    .ToList();

                    var konngruppen = uebergruppen.OrderBy(g => g.Gruppenname).ToList();

                    // Number of distinct connector group names.
                    dash.AnzahlKonnektorGruppen = konngruppen.Count;
                    dash.KonnektorenAnzahlZuGruppen = konngruppen.ToDictionary(item => item.Gruppenname, item => item.AnzahlKonnektoren);

                    // Same counting as for connectors, over the tenant-filtered terminal group
                    // assignments.
                    var kgruppen = kartenterminalgruppen
                   .Select(kg => kg.Gruppe.Gruppenname)
                   .GroupBy(gruppe => gruppe)
                   .Select(gruppe => new { Gruppenname = gruppe.Key, AnzahlKartenterminals = gruppe.Count() })
                   .ToList();

                    var ktgruppen = kgruppen.OrderBy(g => g.Gruppenname).ToList();

                    // Stays an IQueryable, so each Count below runs its own database query. The
                    // inner join counts only terminals that have a matching boarding row, so these
                    // two totals can add up to less than GesamtanzahlKTs.
                    var query = from terminal in _context.Kartenterminal
                                join board in _context.Boarding
                                on terminal.BoardingId equals board.BoardingId
                                where mandantIds.Contains(terminal.MandantId)
                                select new { terminal.KartenterminalId, terminal.MandantId, isOnline = DateTime.Compare(board.FirstOnline, board.FirstNotOnline) > 0 };

                    dash.AnzVerbundenerKTs = query.Count(row => row.isOnline);
                    dash.AnzNichtVerbundenerKTs = query.Count(row => !row.isOnline);

                    // A value from 0.0 to 1.0; the thresholds below pick the colour of the dot.
                    var rate = getDurchschnittErreichbarkeit(kartenterminals);

                    // For example, 0.93 gives a green dot with "93.0 %", 0.75 a yellow one and 0.5
                    // a red one. No terminals give 0, which shows red; the "P1" formatting follows
                    // the current culture.
                    if (rate >= 0.9)
                    {
                        dash.DurchschnittErreichbarkeit = "<div class=\"green-dot\"></div>" + rate.ToString("P1");
                    }
                    else if (rate < 0.9 && rate >= 0.7)
                    {
                        dash.DurchschnittErreichbarkeit = "<div class=\"yellow-dot\"></div>" + rate.ToString("P1");
                    }
                    else
                    {
                        dash.DurchschnittErreichbarkeit = "<div class=\"red-dot\"></div>" + rate.ToString("P1");
                    }

                    dash.AnzahlKartenterminalGruppen = ktgruppen.Count;
                    dash.KartenterminalsAnzahlZuGruppen = ktgruppen.ToDictionary(item => item.Gruppenname, item => item.AnzahlKartenterminals);

                    // The same value serves as both default arguments of GetParameter.
                    string defintervall = "30";

                    string intervall = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "DashboardRefreshInSec", defintervall, defintervall);

                    // The parameter is in seconds and the view gets milliseconds: "30" becomes
                    // 30000, and "0" is replaced by 86400, giving 86400000. int.Parse throws on a
                    // non-numeric value.
                    ViewBag.DashboardRefreshInSec = int.Parse(intervall == "0" ? "86400": intervall) * 1000;

                    List<Ereignisgesamtbericht> ereigbericht = null;

                    // Konnektorereignisse nur bei bestehender Berechtigung laden
                    if (!grantedFunctions.Contains("Konnektoren.Read"))
                    {
                        // Without Konnektoren.Read, reports whose event type is "Konnektor" are
                        // left out; all reports are limited to actions of the permitted tenants.
                        ereigbericht = await _context.Ereignisgesamtbericht
                        .Include(b => b.Ereignisaktion)
                        .Include(b => b.Ereignisaktion.Ereignis)
                        .Include(b => b.Ereignisaktion.Mandant)
                        .Include(b => b.Ereignisaktion.Gruppe)
                        .Where(b => mandanten.Contains(b.Ereignisaktion.Mandant) && b.Ereignisaktion.Ereignis.Typ != "Konnektor")
                        .OrderBy(e => e.Ereignisaktion.Aktionsname)
                        .ToListAsync();
                    }
                    else
                    {
                        // With the right, every report of the permitted tenants is loaded.
                        ereigbericht = await _context.Ereignisgesamtbericht
                        .Include(b => b.Ereignisaktion)
                        .Include(b => b.Ereignisaktion.Ereignis)
                        .Include(b => b.Ereignisaktion.Mandant)
                        .Include(b => b.Ereignisaktion.Gruppe)
                        .Where(b => mandanten.Contains(b.Ereignisaktion.Mandant))
                        .OrderBy(e => e.Ereignisaktion.Aktionsname)
                        .ToListAsync();
                    }
                    // The in-memory sort with NumberComparer replaces the database order by action
                    // name.
                    dash.GesamtBerichte = ereigbericht.OrderBy(b => b.Ereignisaktion.Aktionsname, new NumberComparer()).ToList();

                    // History is grouped per user in the database, so only one row per user is
                    // transferred.
                    if (kt_ids != null && kt_ids.Any())
                    {
                        var kartenterminalhistorie = await _context.Kartenterminalhistorie
                        .Where(k => kt_ids.Contains(k.KartenterminalId))
                        .GroupBy(h => h.Benutzer)
                        .Select(g => new
                        {
                            Benutzer = g.Key,
                            Anzahl = g.Count()
                        })
                        .ToListAsync();

                        // User names become the dictionary keys.
                        dash.LogsBenutzer = kartenterminalhistorie.ToDictionary(x => x.Benutzer, x => x.Anzahl);
                        // The total is the sum of the per-user counts.
                        dash.GesamtanzahlLogs = kartenterminalhistorie.Sum(x => x.Anzahl);
                    }
                    else
                    {
                        // LogsBenutzer stays unset in this case.
                        dash.GesamtanzahlLogs = 0;
                    }

                    // Set to an empty list so the view gets a list even when the user has no
                    // scripts.
                    dash.Skripts = new List<SkriptDashboard>();

                    // Only the current user's own configurations are listed.
                    List<Konfiguration> konfis = await _context.Konfiguration
                    .Include(k => k.Gruppe)
                    .Where(k => k.Benutzer == this.User.Identity.Name).ToListAsync();

                    if (konfis.Count > 0)
                    {
                        foreach (Konfiguration conf in konfis.OrderBy(k => k.Scriptname))
                        {
                            // The stored request JSON is parsed only to count its bricks for the
                            // overview.
                            var bricks = System.Text.Json.JsonSerializer.Deserialize<List<Brick>>(conf.ScriptRequest);
                            dash.Skripts.Add(new SkriptDashboard
                            {
                                Name = conf.Scriptname,
                                AnzBricks = bricks.Count,
                                LetzteAusführung = conf.LastExecution,
                                NaechsteAusführung = conf.NextExecution
                            });
                        }
                    }

                    //Berechtigungen und Dashboardanzeige

                    var order = await _context.DashboardOrder.Where(b => b.Benutzer == this.User.Identity.Name).FirstOrDefaultAsync();

                    // Permitted panels in master order; either filtered or reset below.
                    List<string> granted_dashboard = await GetGrantedDashboardSequence(grantedFunctions); // Berechtigte Dashboards

                    if (order != null) //Für den Benutzer existiert schon eine Order
                    {
                        if (id == "true") //Dashboard wurde manuell aufgerufen 
                        {
                            // Joins the permitted panels with ';' and leaves the separator out
                            // after the last one. For example, ["BOARDING", "MONITORING"] becomes
                            // "BOARDING;MONITORING".
                            var disabledDashboards = "";

                            foreach (var sequence in granted_dashboard)
                            {
                                disabledDashboards += sequence;
                                if (sequence != granted_dashboard.Last())
                                {
                                    disabledDashboards += ";";
                                }
                            }

                            // A manual call replaces any custom order or removal with the full
                            // permitted default order.
                            order.Order = disabledDashboards;

                            // The loaded row is already tracked, so the save below writes the new
                            // order.
                            _context.DashboardOrder.Update(order);

                            await _context.SaveChangesAsync();
                        }
                        else
                        {
                            // The stored order decides the sequence and the rights decide what
                            // stays. For example, stored "MONITORING;BOARDING" with permitted
                            // [BOARDING, KARTENTERMINALS] gives [BOARDING]. A permitted panel
                            // missing from the stored order stays hidden, and an empty entry from
                            // a trailing ';' is dropped.
                            List<string> dbsequence = order.Order.Split(';').ToList();

                            List<string> newSequence = new List<string>();

                            foreach (var s in dbsequence)
                            {
                                if (granted_dashboard.Contains(s))
                                {
                                    newSequence.Add(s);
                                }
                            }

                            granted_dashboard = newSequence;
                        }
                    }
                    // Users without a stored order get the permitted panels in master order.
                    dash.DashBoardSequence = granted_dashboard;

                    // Konnektoren

                    var konnektoren = await _context.Konnektor.OrderBy(k => k.Bezeichnung).ToListAsync();
                    // All connector contexts are loaded once and counted per connector in memory
                    // inside the loop.
                    var kontext = await _context.KonnektorKontext.ToListAsync();

                    List<KonnektorDashboard> knk = new List<KonnektorDashboard>();
                    List<KonnektorRessourcenDashboard> knkRessources = new List<KonnektorRessourcenDashboard>();

                    // Each connector runs several database queries: severities, cards and two
                    // terminal counts.
                    foreach (Konnektor konnektor in konnektoren)
                    {
                        // Counts operating-status rows per severity for this connector.
                        var severities = await _context.KonnektorBetriebsstatus
                         .Where(b => b.KonnektorId == konnektor.KonnektorId)
                         .GroupBy(b => b.Severity)
                         .Select(b => new
                         {
                             Severity = b.Key,
                             Anz = b.Count()
                         }).ToListAsync();

                        // Kept as (severity, count) pairs in the order the grouping query returned
                        // them.
                        List<(string, int)> states = new List<(string, int)>();

                        foreach (var severity in severities)
                        {
                            states.Add((severity.Severity, severity.Anz));
                        }

                        // The context count uses the list loaded before the loop.
                        knk.Add(new KonnektorDashboard
                        {
                            Bezeichnung = konnektor.Bezeichnung,
                            AnzKtxte = kontext.Where(k => k.KonnektorId == konnektor.KonnektorId).Count(),
                            LAN = konnektor.LANStatus,
                            TI = konnektor.TIStatus,
                            SIS = konnektor.SISStatus,
                            Betriebszustand = states
                        });

                        // Ressourcedashboards

                        var karten = await _context.KonnektorKarte.Include(k => k.KonnektorKontext)
                          .Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId)
                          .GroupBy(k => k.CardType)
                          .Select(k => new
                          {
                              CardType = k.Key,
                              Anz = k.GroupBy(c => c.ICCSN).Count()
                          }).ToListAsync();

                        //KTV

                        var konnektorkarten = _context.KonnektorKartenterminal.Include(k => k.KonnektorKontext)
                        .Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId)
                        .Where(kt => kt.Connected == true)
                        .GroupBy(k => k.MACAddress)
                        .Select(k => new
                        {
                            MAC = k.Key
                        });

                        // Counts distinct MAC addresses with Connected true over all contexts of
                        // this connector, so a terminal seen in several contexts counts once.
                        int ktv = await konnektorkarten.CountAsync();

                        //KTNV

                        var konnektorktnvkarten = _context.KonnektorKartenterminal.Include(k => k.KonnektorKontext)
                        .Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId)
                        .Where(kt => kt.Connected == false)
                        .GroupBy(k => k.MACAddress)
                        .Select(k => new
                        {
                            MAC = k.Key
                        });

                        // Same count for Connected false; a MAC with both connected and
                        // disconnected rows is counted in both figures.
                        int ktnv = await konnektorktnvkarten.CountAsync();

                        // Card counts are distinct ICCSNs per card type, taken from the grouped
                        // query above. A missing type yields 0 through FirstOrDefault.
                        knkRessources.Add(new KonnektorRessourcenDashboard
                        {
                            Bezeichnung = konnektor.Bezeichnung,
                            AnzKTsVerbunden = ktv,
                            AnzKTsNVerbunden = ktnv,
                            AnzSMCBs = karten.Where(k => k.CardType == "SMCB").Select(k => k.Anz).FirstOrDefault(),
                            AnzHBAs = karten.Where(k => k.CardType == "HBA").Select(k => k.Anz).FirstOrDefault()
                        });
                    }

                    dash.Konnektoren = knk;
                    dash.KonnektorRessourcen = knkRessources;

                    //Verwaltete Karten

                    var karten_verwaltet = await _context.KarteVerwaltet
                         .GroupBy(k => k.CardType)
                         .Select(gruppe => new
                         {
                             CardType = gruppe.Key,
                             AnzGesamt = gruppe.Count(),
                             AnzInAblauf = gruppe
                             .Where(k => DateTime.Compare(DateTime.Now.AddMonths(3), k.CertificateExpirationDate) >= 0)
                             .Count(),
                             AnzAbgelaufen = gruppe
                             .Where(k => DateTime.Compare(DateTime.Now, k.CertificateExpirationDate) >= 0)
                             .Count()
                         }).ToListAsync();

                    // Each card type's expiry window uses the local clock. AnzInAblauf counts
                    // certificates expiring within three months and includes those already
                    // expired, so AnzAbgelaufen is a subset of it. For example, a certificate that
                    // expired a month ago counts in both.
                    List<KartenVerwaltetDashboard> karteVerwaltet = new List<KartenVerwaltetDashboard>();

                    foreach (var karte in karten_verwaltet)
                    {
                        // Counts distinct ICCSNs of this card type among all connector cards whose
                        // PinStatus does not contain "VERIFIED".
                        var AnzNVerifiziert = await _context.KonnektorKarte
                        .Where(k => k.CardType == karte.CardType)
                        .Where(k => k.PinStatus.Contains("VERIFIED") == false)
                        .GroupBy(k => k.ICCSN).CountAsync();

                        karteVerwaltet.Add(
                             new KartenVerwaltetDashboard
                             {
                                 CardType = karte.CardType,
                                 AnzGesamt = karte.AnzGesamt,
                                 AnzInAblauf = karte.AnzInAblauf,
                                 AnzAbgelaufen = karte.AnzAbgelaufen,
                                 AnzNVerifiziert = AnzNVerifiziert
                             }
                            );
                    }

                    // Card figures are assigned only here, inside the tenant branch.
                    dash.Karten = karteVerwaltet;
                }
           }
            else
            {
                // This branch stores the plain string "86400", while the authenticated branch
                // stores an int in milliseconds.
                ViewBag.DashboardRefreshInSec = "86400";
            }

            var msg = await TerminalManagementsystem.Data.StoredLicence.GetStoredLicence(_context);

            // Stored license, status and failure text; the status is not used further.
            var (storedLicence, status, failure) = msg;

            // The license is verified only when a stored license exists and no failure was
            // recorded.
            if (storedLicence != null && failure == null)
            {
                try
                {
                    // The token check returns a result and an optional end date; any exception it
                    // throws is turned into the error message below.
                    var (result, runtime) = LizenzServer.Data.JWTLizenz.ConfirmJWTLizenz(_configuration, storedLicence.PackageToken);

                    double days = 0;

                    if(runtime != null)
                    {
                        DateTime value = (DateTime)runtime;
                        // Only whole calendar days are compared. For example, an end date on the
                        // 12th and today the 10th gives 2 days. The same date gives 0 and shows
                        // the expired message, as does a missing end date.
                        TimeSpan diff = value.Date - DateTime.Now.Date;
                        days = diff.TotalDays;
                    }
                    
                    // Exactly one day remaining gets the singular wording in red.
                    if(days == 1)
                    {
                        ViewBag.LizenzShow = $"<span class=\"text-danger\">Die TMS-Lizenz ist noch {days} Tag gültig.</span>";
                    }
                    else if(days > 1) 
                    {
                        ViewBag.LizenzShow = $"Die TMS-Lizenz ist noch {days} Tage gültig.";
                    }
                    else
                    {
                        ViewBag.LizenzShow = "<span class=\"text-danger\">Die TMS-Lizenz ist abgelaufen!</span>";
                    }
                }
                catch(Exception e) 
                {
                    // The exception message is put into the HTML of the notice.
                    ViewBag.LizenzShow = $"<span class=\"text-danger\">Die TMS-Lizenz zeigt folgenden Fehler: {e.Message}</span>";
                }
                
            }
            else if(failure != null)
            {
                // A recorded failure is shown instead of running the token check.
                ViewBag.LizenzShow = $"<span class=\"text-danger\">Die TMS-Lizenz zeigt folgenden Fehler: {failure}</span>";
            }
            else if(storedLicence == null)
            {
                // Reached only when there is neither a license nor a failure text.
                ViewBag.LizenzShow = "<span class=\"text-danger\">Keine TMS-Lizenz vorhanden. Bitte laden Sie zunächst die Lizenzdatei!</span>";
            }

            //KartenterminalProxyDaten
            var daten = dash;

            // No default is given; only the exact string "true" marks the proxy service as active.
            string isactive = await Parameters.GetParameter(_context, "ProxyServiceStatus", null, null);
            daten.ProxyActive = isactive == "true" ? true : false;

            List<Models.ProxyKartenterminal> proxykts = await _context.ProxyKartenterminal.ToListAsync();

            // Active and inactive counts split the proxy terminals by their activated flag; the
            // next pair does the same by connected.
            daten.AnzahlAktiverProxyKts = proxykts.Where(p => p.activated == true).Count();
            daten.AnzahlInaktiverProxyKts = proxykts.Where(p => p.activated == false).Count();

            daten.AnzahlVerbundenerProxyKts = proxykts.Where(p => p.connected == true).Count();
            daten.AnzahlNichtVerbundenerProxyKts = proxykts.Where(p => p.connected == false).Count();

            // Counts proxy terminals per connector name, read through the Konnektor navigation of
            // each loaded row.
            daten.Konnektorproxys = proxykts
            .GroupBy(p => p.Konnektor.Bezeichnung)
            .ToDictionary(p => p.Key, p => p.Count());

            //Wireguarddaten

            List<WireguardConfiguration> konfigs = await _context.WireguardConfiguration.ToListAsync();

            // All WireGuard peers are loaded once and filtered per interface in memory.
            List<WireGuardKartenterminal> kts = await _context.WireGuardKartenterminal.ToListAsync();

            List<Models.WireGuardDashboard> dashwg = new List<Models.WireGuardDashboard>();

            // One entry per interface, sorted by name. A peer counts as taken when Taken is true.
            foreach (WireguardConfiguration config in konfigs.OrderBy(c => c.Name))
            {
                dashwg.Add(new WireGuardDashboard
                {
                    Schnittstelle = config.Name,
                    AnzKartenterminalPeers = kts.Where(w => w.WireguardConfigurationId == config.WireguardConfigurationId).Count(),
                    AnzBelegterKartenterminalPeers = kts.Where(w => w.WireguardConfigurationId == config.WireguardConfigurationId)
                    .Where(w => w.Taken == true).Count(),
                    Aktiv = config.Active,
                    AktivSeit = config.ActivStatusSince
                });
            }

            daten.WireGuardVerbindungen = dashwg;

            // Flags and rights read by the layout and the view.
            ViewBag.Home = true;
            ViewBag.BroadView = true;
            ViewBag.Berechtigung = grantedFunctions;

            return View(daten);
        }

        /// <summary>
        /// Rechnet gegeben einer CIDR-Adresse, ob eine IP-Adresse in in der CIDR-Adressrange liegt
        /// </summary>
        /// <param name="ipAdresse">IP-Adresse</param>
        /// <param name="cidr">CIDR-Adresse(Subnet)</param>
        /// <returns>True wenn IP-Adresse zum Subnet gehört, sonst false</returns>
        private bool IPAddressGehoertZuSubnetz(string ipAdresse, string cidr)
        {
            // Expects exactly one '/'; any other shape returns false instead of throwing.
            string[] cidrTeile = cidr.Split('/');
            if (cidrTeile.Length != 2) { return false; }

            // IPAddress.Parse throws on an invalid address; only the prefix length is
            // range-checked.
            System.Net.IPAddress subnetzIP = System.Net.IPAddress.Parse(cidrTeile[0]);
            int maskenLaenge = int.Parse(cidrTeile[1]);
            if (maskenLaenge < 0 || maskenLaenge > 32) { return false; }

            // The mask and the loop below handle exactly four bytes, so both addresses are treated
            // as IPv4.
            byte[] ipAdresseBytes = System.Net.IPAddress.Parse(ipAdresse).GetAddressBytes();
            byte[] subnetzIPBytes = subnetzIP.GetAddressBytes();

            // Erstelle die Bitmaske anhand der Netzmaske 
            byte[] netzKennzahl = Enumerable.Repeat((byte)255, maskenLaenge / 8).Concat(Enumerable.Repeat((byte)0, 4 - maskenLaenge / 8)).ToArray();
            // Sets the partial byte of the mask. For /20: 20 / 8 = 2 full bytes of 255 and two
            // bytes of 0; the remainder 4 gives 255 << 4 = 4080, which the byte cast truncates to
            // 240, so the mask is 255.255.240.0. For /32 there are four 255 bytes and no partial
            // byte.
            if (maskenLaenge % 8 > 0) { netzKennzahl[maskenLaenge / 8] = (byte)(255 << (8 - (maskenLaenge % 8))); }

            // Prüfe im Subnetz enthalten ist, indem die Netzmaske mit der IP-Adresse bitweise UNDED wird 
            for (int i = 0; i < 4; i++) { if ((ipAdresseBytes[i] & netzKennzahl[i]) != (subnetzIPBytes[i] & netzKennzahl[i])) { return false; } }
            // Every byte matched under the mask.
            return true;
        }

        /// <summary>
        /// Berechnet die durchschnittliche Erreichbarkeit der Kartenterminals
        /// </summary>
        /// <param name="kartenterminals">Liste der Kartenterminals</param>
        /// <returns>Erreichbarkeit (von 0.0 bis 1.0)</returns>
        public double getDurchschnittErreichbarkeit(List<Kartenterminal> kartenterminals)
        {
            double durchschnitt = 0;

            if (kartenterminals.Any())
            {
                // Each terminal's ratio is computed first and then averaged without weighting. For
                // example, A with 9 of 10 gives 0.9 and B with 0 of 0 gives 0.0, so the average is
                // 0.45. A terminal with no measurements pulls the average down.
                durchschnitt = kartenterminals.Select(k => { return ((k.Erreichbar + k.NichtErreichbar != 0) ? ((double)k.Erreichbar / (double)(k.Erreichbar + k.NichtErreichbar)) : 0.0); }).Average();
            }

            // An empty list returns 0, which Index shows with the red dot.
            return durchschnitt;
        }


        /// <summary>
        /// Ruft die Produktdatenblätter der aktuell am meisten genutzen Komponenten (Kartenterminal und Konnektor)
        /// sowie die Ansprechpartner bei Problemen auf
        /// </summary>
        /// <returns>Ansicht mit den Produktdatenblättern, Ansprechpartnern und Erreichbarkeit</returns>
        public async Task<IActionResult> Information()
        {
            TerminalManagementsystem.Data.MasterData data = new TerminalManagementsystem.Data.MasterData(_context);
            // The rights go to the view; this action has no [Authorize], so the user name may be
            // null here.
            List<string> grantedFunctions = await data.getGrantedFunctionList(this.User?.Identity?.Name);
            ViewBag.Berechtigung = grantedFunctions;

            // Each section is bound as it is; a missing section yields null, and that null is
            // passed on to ViewData unchanged.
            var kontaktpersonen = _configuration.GetSection("Information:Cherry:Kontaktpersonen").Get<List<Dictionary<string, string>>>();
            var customKontaktpersonenSection = _configuration.GetSection("Information:Custom:Kontaktpersonen");

            List<Dictionary<string, string>> customKontaktpersonen = customKontaktpersonenSection
                .Get<List<Dictionary<string, string>>>();

            var cherryKontaktformular = _configuration.GetSection("Information:Cherry:Kontaktformular").Get<Dictionary<string,string>>();
            var customKontaktformularSection = _configuration.GetSection("Information:Custom:Kontaktformular");

            Dictionary<string, string> customKontaktformular = customKontaktformularSection
                .Get<Dictionary<string, string>>();

            var cherryErreichbarkeit = _configuration.GetSection("Information:Cherry:Erreichbarkeit").Get<Dictionary<string, string>>();
            var customErreichbarkeitSection = _configuration.GetSection("Information:Custom:Erreichbarkeit");

            Dictionary<string, string> customErreichbarkeit = customErreichbarkeitSection
                .Get<Dictionary<string, string>>();

            // Opening hours are sorted by the weekday index of their key, so "Montag - Freitag"
            // sorts by "Montag" at 0. A key with an unknown day gets -1 and comes first.
            var cherryErreichbarkeitSorted = cherryErreichbarkeit != null ?cherryErreichbarkeit.OrderBy(entry => GetDayOfWeekIndex(entry.Key)).ToList() : null;

            var customErreichbarkeitSorted = customErreichbarkeit != null ? customErreichbarkeit.OrderBy(entry => GetDayOfWeekIndex(entry.Key)).ToList() : null;

            ViewData["CherryKontaktpersonen"] = kontaktpersonen;
            ViewData["CustomKontaktpersonen"] = customKontaktpersonen;
            ViewData["CherryKontaktformular"] = cherryKontaktformular;
            ViewData["CustomKontaktformular"] = customKontaktformular;
            ViewData["CherryErreichbarkeit"] = cherryErreichbarkeitSorted;
            ViewData["CustomErreichbarkeit"] = customErreichbarkeitSorted;

            // Base modules are always marked as present; connector and monitoring can be switched
            // off below.
            ViewData["Basismodule"] = "true";
            ViewData["Konnektormodul"] = "true";

            var (anzahl, aktiv) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

            // The module is marked absent only when both the count and the active value are 0.
            if (anzahl == 0 && aktiv == 0)
            {
                ViewData["Konnektormodul"] = "false";
            }

            ViewData["Monitoringmodul"] = "true";

            (anzahl, aktiv) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Monitoring");

            // Same rule for the monitoring package.
            if (anzahl == 0 && aktiv == 0)
            {
                ViewData["Monitoringmodul"] = "false";
            }

            return View();
        }
        /// <summary>
        /// Takes the text before the first '-' and looks it up in the German weekday list. For
        /// example, "Samstag-Sonntag" gives 5, and an unknown name gives -1.
        /// </summary>
        private int GetDayOfWeekIndex(string dayTag)
        {
            List<string> daysOfWeek = new List<string> { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag","Samstag","Sonntag" };
            string day = dayTag.Split('-')[0].Trim(); // Extract day name and remove any leading/trailing spaces
            return daysOfWeek.IndexOf(day);
        }

        /// <summary>
        /// Loggt den angegebenen Benutzer aus
        /// </summary>
        /// <returns>Anfrage zurück zur Homepage</returns>
        [Authorize]
        public async Task<IActionResult> Logout()
        {
            // The scheme name must match the one under which the cookie handler is registered.
            await HttpContext.SignOutAsync("CookieAuthentication");
            // Relative redirect to the Index action.
            return this.Redirect("Index");
        }

        /// <summary>
        /// Speichert die Reihenfolge der Dashboards für den angemeldeten Benutzer
        /// </summary>
        /// <returns>Ok</returns>
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> ChangeDashboardOrder(string order)
        {
            // A null order saves nothing, but the response is still Ok.
            if (order != null)
            {
                // One row per user name; the posted string is stored as it is. Index later drops
                // any entries the user has no right to.
                var dborder = await _context.DashboardOrder.Where(b => b.Benutzer == this.User.Identity.Name).FirstOrDefaultAsync();

                if (dborder != null)
                {
                    dborder.Order = order;
                    _context.DashboardOrder.Update(dborder);
                }
                else
                {
                    dborder = new TerminalManagementsystem.Models.DashboardOrder();

                    dborder.Order = order;

                    dborder.Benutzer = this.User.Identity.Name;

                    _context.DashboardOrder.Add(dborder);
                }
                await _context.SaveChangesAsync();
            }
            return Ok();
        }

        /// <summary>
        /// Entfernt das angegebene Dashboard
        /// </summary>
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> RemoveDashboard(string col)
        {
            if (col != null)
            {
                var dborder = await _context.DashboardOrder.Where(b => b.Benutzer == this.User.Identity.Name).FirstOrDefaultAsync();

                if (dborder != null)
                {
                    // Removes the name together with its following ';', then any remaining bare
                    // name. For example, removing "B" from "A;B;C" gives "A;C", and removing "C"
                    // from "A;B;C" gives "A;B;", whose trailing empty entry Index drops when it
                    // filters.
                    dborder.Order = dborder.Order.Replace(col + ";", "").Replace(col, "");
                    _context.DashboardOrder.Update(dborder);
                }
                else
                {
                    // Without a stored row, the new order starts from the master sequence without
                    // col, joined with ';'.
                    List<string> reducedSeq = _dashboardsequence;

                    reducedSeq.Remove(col);

                    string disabledDashboards = "";

                    foreach (var sequence in reducedSeq)
                    {
                        disabledDashboards += sequence;
                        if (sequence != reducedSeq.Last())
                        {
                            disabledDashboards += ";";
                        }
                    }

                    dborder = new TerminalManagementsystem.Models.DashboardOrder();

                    dborder.Order = disabledDashboards;

                    dborder.Benutzer = this.User.Identity.Name;

                    _context.DashboardOrder.Add(dborder);
                }
                await _context.SaveChangesAsync();
            }
            return Ok(); 
        }

        /// <summary>
        /// Ruft die Fehlerseite auf.
        /// </summary>
        /// <returns>Liefert Ansicht mit Fehlerinformationen</returns>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Uses the current Activity ID when there is one, otherwise the request's trace
            // identifier.
            return View(new BRIRENEX.Konnektor.Models.ErrorViewModel { RequestId = System.Diagnostics.Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

        /// <summary>
        /// Reads the "mids" claim as a JSON array of tenant IDs and keeps only the IDs that still
        /// exist. For example, a claim of [1, 2, 99] with no tenant 99 gives [1, 2].
        /// </summary>
        private async Task<List<int>> GrantedMandantIds()
        {
            string mids = this.User.FindFirst("mids").Value;

            var mandantIds = System.Text.Json.JsonSerializer.Deserialize<List<int>>(mids);

            var grantedMandantIds = await _context.Mandant
            .Where(m => mandantIds.Contains(m.MandantId))
            .Select(a => a.MandantId)
            .ToListAsync();

            return grantedMandantIds;
        }

        /// <summary>
        /// Wraps MasterData's rights lookup for the given user name.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            TerminalManagementsystem.Data.MasterData data = new TerminalManagementsystem.Data.MasterData(_context);

            List<string> grantedFunctions = await data.getGrantedFunctionList(user);

            return grantedFunctions;
        }
    }
}
