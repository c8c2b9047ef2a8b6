/*
 * Holds authorized controller helpers that work out which mandants the current user may see and
 * how those mandants are arranged. GetMandants reads the permitted IDs from a user claim and loads
 * the matching mandants from the database context. When no list is passed in,
 * getMandantenHierarchie uses those mandants to build a display path from the root.
 * ErhalteSubMandantenListe collects descendant IDs recursively, and IsEmail checks an address
 * against a regex.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;

namespace TerminalManagementsystem.Controllers;

[Authorize]
public partial class MonitoringController(TMSContext context, IConfiguration configuration, PdfEreignisbericht pdfGenerator) : Controller
{
    private readonly TMSContext _context = context;
    private readonly IConfiguration _configuration = configuration;
    private readonly PdfEreignisbericht _pdfGenerator = pdfGenerator;

    private static bool IsEmail(string inputEmail)
    {
        inputEmail = inputEmail.Trim();
        string pattern = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        Regex re = new(pattern);
        if (re.IsMatch(inputEmail))
            return true;
        else
            return false;
    }

    ///<summary>
    /// Es werden alle Mandanten, auf die der aktuelle Benutzer Rechte hat als List<Mandant> zurückgegeben
    ///</summary>
    private async Task<List<Mandant>> GetMandants()
    {
        // The "mids" claim holds a JSON array of integers; "[3,7]" loads mandants 3 and 7.
        var mids = User.FindFirst("mids").Value;
        List<int> mandantIdList = JsonSerializer.Deserialize<List<int>>(mids);
        return await _context.Mandant.Where(m => mandantIdList.Contains(m.MandantId)).ToListAsync();
    }

    private async Task<List<int>> ErhalteSubMandantenListe(List<int> subManIds, int mid)
    {
        // Each child is added before its own descendants, so IDs end up in depth-first order and
        // the starting mandant itself is not added.
        Mandant[] subMandants = await _context.Mandant.Where(m => m.ParentMandantId == mid).ToArrayAsync();
        foreach (var subMan in subMandants)
        {
            subManIds.Add(subMan.MandantId);
            subManIds = await ErhalteSubMandantenListe(subManIds, subMan.MandantId);
        }
        return subManIds;
    }

    // Erstellen der Mandantenhierarchie
    private async Task<string> getMandantenHierarchie(int? mid, List<Mandant> ms = null)
    {
        if (ms == null)
            ms = await GetMandants();
        Mandant currManda = ms.FirstOrDefault(f => f.MandantId == mid);
        List<string> mand_hierarchie = [];
        // The walk moves upward until it reaches a mandant with ParentMandantId 0 or a parent that
        // is missing from ms.
        while (currManda != null && currManda.ParentMandantId != 0)
        {
            mand_hierarchie.Add(currManda.Mandantenname);
            currManda = ms.FirstOrDefault(a => a.MandantId == currManda.ParentMandantId);
        }
        if (currManda != null) mand_hierarchie.Add(currManda.Mandantenname);
        // The names were collected from leaf to root, so reversing them puts the root first.
        mand_hierarchie.Reverse();
        string mandantenhierarchie = "";
        // HTML entity for an arrow, e.g. A, B, C yield "A &#x279C; B &#x279C; C".
        string pfeilchar = "&#x279C;";

        foreach (var mand in mand_hierarchie)
        {
            // The last name gets no arrow after it.
            if (mand == mand_hierarchie.Last())
                mandantenhierarchie += mand;
            else
                mandantenhierarchie += mand + " " + pfeilchar + " ";
        }
        return mandantenhierarchie;
    }
}
