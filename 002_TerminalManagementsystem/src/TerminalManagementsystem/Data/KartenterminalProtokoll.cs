using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Schreibt die Historie eines Kartenterminals (Tabelle Kartenterminalhistorie).
/// </summary>
public class KartenterminalProtokoll
{
    private readonly TMSContext _context;

    public KartenterminalProtokoll(TMSContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Legt einen Eintrag mit dem aktuellen Zeitpunkt an.
    /// </summary>
    public async Task Schreibe(int kartenterminalId, string? benutzer, string? aktion)
    {
        _context.Kartenterminalhistorie.Add(new Kartenterminalhistorie
        {
            KartenterminalId = kartenterminalId,
            DatumZeit = DateTime.Now,
            Benutzer = benutzer ?? "",
            Aktion = aktion ?? ""
        });
        await _context.SaveChangesAsync();
    }
}
