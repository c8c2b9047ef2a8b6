/*
 * Builds the managed-card list page: after a license check and a permission check, it loads every
 * managed card, narrows the list by card type and free text, sorts it, cuts out one page, and
 * attaches a PIN status entry for each connector context that holds each card. The chosen card
 * type, connector mark, text filter, PIN status and sorting are written to cookies on every call.
 * Missing card type, mark, text filter and PIN status are read back from those cookies only when
 * pageNumber is 0. Missing sorting is read back whenever no column is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Data;

namespace TerminalManagementsystem.Controllers;

public partial class KartenVerwaltetController : Controller
{
    public async Task<IActionResult> Index(int pageSize, int pageNumber, string? filter, string? sortedColumn, string? sortedSequence, string? Kartentyp, string? Markstore, string? Pinstatus)
    {
        (int minValue, int maxValue) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

        // This check runs before the permission check, so it redirects even users who have the
        // permissions.
        if (minValue == 0 && maxValue == 0) // TMS ohne Konnektor lizenziert
        {
            return this.RedirectToAction("Index", "Home");
        }

        List<string> berechtigungen = await getBerechtigungen(this.User?.Identity?.Name!);

        // Both permissions are required; lacking either one sends the user to the login page.
        if (!berechtigungen.Contains("Konnektoren.Read") || !berechtigungen.Contains("Karten.Read"))
        {
            return this.RedirectToAction("Login", "Benutzer");
        }

        // The whole table is loaded, and all card filtering, sorting and paging below happens in
        // memory.
        var kartenVerwaltet = await _context.KarteVerwaltet.ToListAsync();

        // The types are collected before the type filter, so the dropdown still offers every type
        // after one is chosen.
        List<string> typen = kartenVerwaltet.Select(k => k.CardType).Distinct().ToList();
        if (Kartentyp == null && pageNumber == 0)
        {
            Kartentyp = Cookies.Get(Request, "TMSKartenVerwaltetKartentyp");
        }
        if (Kartentyp != null)
        {
            kartenVerwaltet = kartenVerwaltet.Where(k => k.CardType == Kartentyp).ToList();
        }
        // The effective value, including null, is stored, so a null selection replaces the earlier
        // cookie value.
        Cookies.Set(Response, "TMSKartenVerwaltetKartentyp", Kartentyp!);
        ViewData["Kartentyp"] = new SelectList(typen, Kartentyp); // für die Filter DropDown-Liste

        var connectorlist = await _context.Konnektor.OrderBy(c => c.Bezeichnung).ToListAsync();
        List<BRIRENEX.Konnektor.Models.Konnektor> connectors = connectorlist;

        List<KonnektorMark> marks = await _context.KonnektorMark.Where(m => m.Benutzer == this.User.Identity!.Name).ToListAsync();
        
        // The mark cookie is only consulted if the user owns marks. Its format is "name|on", and
        // the name is used only when the part after the bar is "on".
        if (pageNumber == 0 && Markstore == null && marks.Count > 0)
        {
            string? markstore = Cookies.Get(Request, "TMSKonnektorMarkstore");
            if (markstore != null)
            {
                string[] markstore1 = markstore.Split('|');
                string mark_on = markstore1[1];

                if (mark_on == "on")
                {
                    Markstore = markstore1[0];
                }
            }
        }
        // "Alle" means no mark restriction. A mark only narrows the connector list, which later
        // limits the connector cards joined in, not the managed cards themselves.
        if (Markstore != null && Markstore != "Alle")
        {
            var konids = marks.Where(m => m.MarkName == Markstore).Select(m => m.KonnektorId).Distinct().ToList();
            connectors = connectors.Where(k => konids.Contains(k.KonnektorId)).ToList();
        }

        // For null or "Alle" the cookie is set to null; otherwise, for example, mark "Praxis1" is
        // stored as "Praxis1|on".
        Cookies.Set(Response, "TMSKonnektorMarkstore", Markstore == null || Markstore == "Alle" ? null! : Markstore + "|on");

        var markouts = marks.Select(m => m.MarkName).Distinct().ToList();
        ViewData["MarkList"] = new SelectList(markouts.OrderBy(m => m, new NumberComparer()), Markstore); // für die Filter DropDown-Liste
        // Taken after the type filter but before the text filter, so it can exceed the number of
        // rows on the pages.
        ViewBag.Count = kartenVerwaltet.Count(); // Anzahl der angeforderten kartenVerwaltet

        if (filter == null && pageNumber == 0)
        {
            filter = Cookies.Get(Request, "TMSKartenVerwaltetFilter");
        }

        if (filter != null)
        {
            // Matches a substring of the ICCSN, the card type, the holder name, or the expiry date
            // formatted as dd.MM.yyyy, so "2025" finds a card expiring on 31.12.2025.
            kartenVerwaltet = kartenVerwaltet.Where(k => k.ICCSN.Contains(filter) || k.CardType.Contains(filter) || k.CertificateExpirationDate.ToString("dd.MM.yyyy").Contains(filter) || (k.CardHolderName != null && k.CardHolderName.Contains(filter))).ToList(); // Filterung
        }

        Cookies.Set(Response, "TMSKartenVerwaltetFilter", filter!);

        if (Pinstatus == null && pageNumber == 0)
        {
            Pinstatus = Cookies.Get(Request, "TMSKartenVerwaltetPinstatus");
        }
        Cookies.Set(Response, "TMSKartenVerwaltetPinstatus", Pinstatus!);
        // The PIN status is not applied here. It filters connector entries per card after paging,
        // so it does not change cnt or the page count.
        ViewData["Pinstatus"] = new SelectList(new List<string>{"VERIFIED","VERIFIABLE","BLOCKED"}, Pinstatus); // für die Filter DropDown-Liste

        // Counts the cards after the type and text filters. This count drives the page count.
        var cnt = kartenVerwaltet.Count();

        if (pageNumber == 0)
        {
            pageNumber = 1;
        }

        var psize = await Parameters.GetParameter(_context, "StandardPageSize", "100", "100");
        string? n = psize;
        // If the parameter does not parse, numberSetting stays 0 and the page size from the
        // request is kept.
        _ = int.TryParse(n, out int numberSetting);

        if (numberSetting != 0 && pageSize == 0)
        {
            pageSize = numberSetting;
        }
        // Anzahl Seiten berechnen
        int pageCount = cnt / pageSize;
        // Rounds the page count up: with cnt 250 and pageSize 100, 250/100 gives 2, and 200 < 250
        // raises it to 3.
        if (pageCount * pageSize < cnt)
        {
            pageCount++;
        }

        // The sorting cookie holds "column|sequence" and is restored whenever no column is given,
        // regardless of the page number.
        if (sortedColumn == null)
        {
            string? TMSKartenVerwaltetSorting = Cookies.Get(Request, "TMSKartenVerwaltetSorting");
            if (TMSKartenVerwaltetSorting != null)
            {
                string[] lastSorting = TMSKartenVerwaltetSorting.Split('|');
                sortedColumn = lastSorting[0];
                sortedSequence = lastSorting[1];
            }
        }

        // Any sequence other than "sorted-desc" sorts ascending, and an unknown or missing column
        // falls to the default case.
        switch (sortedColumn)
        {
            case "CardType":
                {
                    if (sortedSequence == "sorted-desc")
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderByDescending(b => b.CardType).ToList();
                    }
                    else
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderBy(b => b.CardType).ToList();
                    }
                    break;
                }
            case "ICCSN":
                {
                    if (sortedSequence == "sorted-desc")
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderByDescending(b => b.ICCSN).ToList();
                    }
                    else
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderBy(b => b.ICCSN).ToList();
                    }
                    break;
                }
            case "CardHolderName":
                {
                    if (sortedSequence == "sorted-desc")
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderByDescending(b => b.CardHolderName).ToList();
                    }
                    else
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderBy(a => a.CardHolderName).ToList();
                    }
                    break;
                }
            case "CertificateExpirationDate":
                {
                    if (sortedSequence == "sorted-desc")
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderByDescending(b => b.CertificateExpirationDate).ToList();
                    }
                    else
                    {
                        kartenVerwaltet = kartenVerwaltet.OrderBy(b => b.CertificateExpirationDate).ToList();
                    }
                    break;
                }
            default:
                {
                    kartenVerwaltet = kartenVerwaltet.OrderBy(b => b.ICCSN).ToList(); // das ist wegen der Anzeige der Sortierfeldpfeile
                    // Setting the column and sequence here also makes the cookie below store
                    // "ICCSN|sorted-asc".
                    sortedColumn = "ICCSN";
                    sortedSequence = "sorted-asc";
                    break;
                }
        }
        Cookies.Set(Response, "TMSKartenVerwaltetSorting", sortedColumn + "|" + sortedSequence); // Sorting merken

        // Zeilenbegrenzung des Index-Views
        kartenVerwaltet = kartenVerwaltet.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();

        List<KarteVerwaltetView> kartenView = new();

        // Terminals and connector cards are loaded only for connectors that passed the mark
        // filter.
        var konnektorKartenterminals = await _context.KonnektorKartenterminal.Include(k => k.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor).Where(k => connectors.Contains(k.KonnektorKontext.Konnektor)).ToListAsync();
        var konnektorKarten = await _context.KonnektorKarte.Include(k => k.KonnektorKontext).Include(k => k.KonnektorKontext.Konnektor).Where(k => connectors.Contains(k.KonnektorKontext.Konnektor)).ToListAsync();

        foreach (var karte in kartenVerwaltet)
        {
            // Connector card rows are matched to the managed card by ICCSN.
            var karten = konnektorKarten.Where(k => k.ICCSN == karte.ICCSN).ToList();

            if (Pinstatus != null)
            {
                karten = karten.Where(k => k.PinStatus != null && k.PinStatus.Contains(Pinstatus)).ToList();
            }
            var konids = karten.Select(k => k.KonnektorKontext.KonnektorId).Distinct().ToList();
            // Read as (no mark and no PIN status) or at least one matching connector. With the
            // value "Alle" or a PIN status set, cards absent from every connector are left out.
            if (Markstore == null && Pinstatus == null || konids.Any() == true)
            {
                kartenView.Add(new KarteVerwaltetView { Karte = karte }); // es werden auch Karten angezeigt, die nicht mehr auf Konnektoren verfügbar sind
            }

            // Runs only when konids is non-empty, and in that case the card was just added above,
            // so kartenView[^1] is always this card's view entry.
            foreach (var konid in konids)
            {
                // Joins the card rows and terminal rows of one connector on CtId, then keeps the
                // first entry per MandantId and ClientSystemId pair, giving one entry per context.
                var pinstatuslist = karten.Where(kkt => kkt.KonnektorKontext.KonnektorId == konid).Join(konnektorKartenterminals.Where(kkt => kkt.KonnektorKontext.KonnektorId == konid), k => k.CtId, kt => kt.CtId, (k, kt) => new PinStatusItem { Konnektor = k.KonnektorKontext.Konnektor.Bezeichnung, Kartenterminal = kt.CardTerminalName, Slot = k.SlotId, MandantId = k.KonnektorKontext.MandantId, ClientSystemId = k.KonnektorKontext.ClientSystemId, PinStatus = k.PinStatus ?? "-", GetPinStatusTimestamp = k.GetPinStatusTimestamp }).GroupBy(k => new { k.MandantId, k.ClientSystemId }).Select(k => k.First()).ToList();

                if (pinstatuslist.Any())
                {
                    // Entries from each further connector are merged into the list, and the whole
                    // list is re-sorted by MandantId.
                    kartenView[^1].PinStatusListe = pinstatuslist.Concat(kartenView[^1].PinStatusListe ?? new()).OrderBy(m => m.MandantId).ToList();
                }
            }
        }

        var kartenRefresh = "60";
        kartenRefresh = await Parameters.GetParameter(_context, "ManagedCardsRefreshInSec", kartenRefresh, kartenRefresh);
        // Converts seconds to milliseconds, so 60 becomes 60000. A value of 0 is replaced by 86400
        // seconds, giving 86400000.
        ViewBag.kartenRefresh = int.Parse(kartenRefresh == "0"? "86400" : kartenRefresh) * 1000;
        ViewBag.Berechtigung = berechtigungen; // Berechtigungsstring des jeweiligen Users

        ViewBag.KartenVerwaltet = true;
        ViewBag.Konnektoren = true;
        ViewBag.BroadView = true;

        ViewBag.sortedColumn = sortedColumn;
        ViewBag.sortedSequence = sortedSequence;
        ViewBag.pageSize = pageSize;
        ViewBag.pCount = pageCount;  // Anzahl Seiten
        // Holds 1 when the request asked for page 0, since it was replaced above.
        ViewBag.pNumber = pageNumber;   // aktuelle Seite
        ViewBag.Filter = filter;
        return View(kartenView);
    }
}
