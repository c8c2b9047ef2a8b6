/*
 * Keeps per-user column visibility preferences for pages as PageColumnVisibility rows, each keyed
 * by the signed-in user's name, a page name and a column label. RemoveColumn and UpdateColumn
 * create or change one such row. GetColumnsToBeRemoved matches the stored rows against the column
 * list a page sends and reports which columns are hidden. GetVisibilityOfColumns renders the
 * stored rows as checkbox HTML inside a JSON result. Every query filters on User.Identity.Name, so
 * which rows are touched depends on the caller's identity.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public class PageColumnManager : Controller
    {
        private readonly TMSContext _context;

        public PageColumnManager(TMSContext context)
        {
            _context = context;
        }

        [HttpPost]
        public async Task<IActionResult> RemoveColumn(string page, string column)
        {
            // When page or column is missing, nothing is stored, but the response is still 200 OK.
            if (page != null && column != null)
            {
                // If duplicate rows match, FirstOrDefaultAsync picks one and only that row is
                // changed.
                PageColumnVisibility? pcv = await _context.PageColumnVisibility
                    .FirstOrDefaultAsync(p => p.Benutzer == User.Identity!.Name &&
                        p.Spaltenbezeichnung == column &&
                        p.SeitenName == page);
                if (pcv != null)
                {
                    pcv.Sichtbar = false;
                    _context.PageColumnVisibility.Update(pcv);
                }
                else
                {
                    // With no row yet, one is created already hidden, so hiding works before any
                    // other preference exists.
                    pcv = new PageColumnVisibility()
                    {
                        Spaltenbezeichnung = column,
                        Benutzer = User.Identity!.Name!,
                        SeitenName = page,
                        Sichtbar = false
                    };
                    _context.PageColumnVisibility.Add(pcv);
                }
                // Update and Add only stage the change; this call writes it.
                await _context.SaveChangesAsync();
            }
            return Ok();
        }

        /// <summary>
        /// Same insert-or-update as RemoveColumn, but with the caller's flag, so RemoveColumn
        /// behaves like UpdateColumn with visible set to false.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> UpdateColumn(string page, string column, bool visible)
        {
            if (column != null && page != null)
            {
                PageColumnVisibility? pcv = await _context.PageColumnVisibility
                    .FirstOrDefaultAsync(p => p.Benutzer == User.Identity!.Name &&
                        p.Spaltenbezeichnung == column &&
                        p.SeitenName == page);
                if (pcv != null)
                {
                    pcv.Sichtbar = visible;
                    _context.PageColumnVisibility.Update(pcv);
                }
                else
                {
                    pcv = new PageColumnVisibility()
                    {
                        Spaltenbezeichnung = column,
                        Benutzer = User.Identity!.Name!,
                        SeitenName = page,
                        Sichtbar = visible
                    };
                    _context.PageColumnVisibility.Add(pcv);
                }
                await _context.SaveChangesAsync();
            }
            return Ok();
        }
        [HttpPost]
        public async Task<IActionResult> GetColumnsToBeRemoved(string page, List<PageColumns> colnames)
        {
            List<PageColumns> columnstoberemoved = new List<PageColumns>();
            if (page != null && colnames != null)
            {
                // All of this user's rows for the page are loaded once and reused for both the
                // deletion and the lookups below.
                List<PageColumnVisibility> pageColumnOrders = await _context.PageColumnVisibility
                    .Where(p => p.Benutzer == User.Identity!.Name)
                    .Where(p => p.SeitenName == page)
                    .ToListAsync();
                // Stored rows whose label is not among the sent names are deleted, e.g. stored A,
                // B, C with sent A, B removes C.
                List<PageColumnVisibility> toberemoved = pageColumnOrders.Where(p => colnames.Select(c => c.colname).ToList().Contains(p.Spaltenbezeichnung) == false).ToList();
                if (toberemoved.Count > 0)
                {
                    _context.PageColumnVisibility.RemoveRange(toberemoved);
                    await _context.SaveChangesAsync();
                }
                // For each sent column, a missing row is added as visible, and a stored hidden row
                // is reported back. A stored visible row needs nothing.
                foreach (PageColumns colname in colnames)
                {
                    // The lookup uses the in-memory list, which still holds deleted rows, but
                    // those labels never occur in colnames.
                    PageColumnVisibility? pcv = pageColumnOrders.Where(c => c.Spaltenbezeichnung == colname.colname).FirstOrDefault();
                    if (pcv == null)
                    {
                        pcv = new PageColumnVisibility()
                        {
                            Benutzer = User.Identity!.Name!,
                            SeitenName = page,
                            Spaltenbezeichnung = colname.colname,
                            Sichtbar = true
                        };
                        _context.PageColumnVisibility.Add(pcv);
                    }
                    else if (pcv.Sichtbar == false)
                    {
                        columnstoberemoved.Add(colname);
                    }
                }
                // Persists the added rows; with an empty colnames every row for the page was
                // deleted above and an empty list is returned.
                await _context.SaveChangesAsync();
            }
            return Json(new { columnstoberemoved });
        }
        [HttpPost]
        public async Task<IActionResult> GetVisibilityOfColumns(string page)
        {
            // Stays null when page is null or no rows exist, so the JSON then carries null
            // content.
            string content = default!;
            if (page != null)
            {
                List<PageColumnVisibility> pageColumnOrders = await _context.PageColumnVisibility
                    .Where(p => p.Benutzer == User.Identity!.Name)
                    .Where(p => p.SeitenName == page)
                    .OrderBy(p => p.Spaltenbezeichnung)
                    .ToListAsync();
                if (pageColumnOrders.Count > 0)
                {
                    content = "<div class=\"row\">";
                    foreach (PageColumnVisibility pageColumnOrder in pageColumnOrders)
                    {
                        // The label is encoded once and reused both as visible text and inside the
                        // data-col attribute.
                        string columnName = WebUtility.HtmlEncode(pageColumnOrder.Spaltenbezeichnung);
                        content += "<div class=\"col-1\"></div>";
                        content += "<div class=\"col-8\">" + columnName;
                        content += "</div>";
                        // The checkbox is checked only when Sichtbar is true, and data-col carries
                        // the label to identify the column.
                        content += $"<div class=\"col-2 text-end\"><input type=\"checkbox\" class=\"columns\" data-col=\"{columnName}\" {(pageColumnOrder.Sichtbar == true ? "checked" : "")}/>";
                        content += "</div>";
                        content += "<div class=\"col-1\"></div>";
                    }
                    content += "</div>";
                }
            }
            return Json(new { content });
        }
    }
}
