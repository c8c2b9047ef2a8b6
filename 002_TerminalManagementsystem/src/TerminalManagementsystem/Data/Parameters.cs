/*
 * Reads and writes single rows of the Parameter table by name, and keeps each row's description in
 * step with ParameterBeschreibungDictionary on every read. GetParameter can also seed a missing
 * row through SetParameter when both a value and a default are supplied. Every change is saved at
 * once rather than batched.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

public static class Parameters
{
    /// <summary>
    /// The Parameterwert argument is not a lookup key. It is only the value stored and returned
    /// when no row exists yet, and only if ParameterDefault is also given. With either of them
    /// null, a missing parameter yields null and nothing is written.
    /// </summary>
    public static async Task<string?> GetParameter(
        TMSContext dbcontext, string Parametername, string? Parameterwert = null, string? ParameterDefault = null)
    {
        string? parameterWert = null;
        var parameters = await dbcontext.Parameter.Where(p => p.Parametername == Parametername).ToListAsync();
        if (!parameters.Any()) // no parameter found
        {
            if (Parameterwert != null && ParameterDefault != null)
            {
                await SetParameter(dbcontext, Parametername, Parameterwert, ParameterDefault,
                    ParameterBeschreibungDictionary.GetParameterBeschreibung(Parametername) ?? "Keine Beschreibung");
                parameterWert = Parameterwert;
            }
        }
        else
        {
            // Keeps the first row the query returned, which has no defined order, and saves after
            // each deletion. For example, with three rows, two are removed and two saves occur.
            if (parameters.Count > 1) // more than one parameter found
                foreach (var parameter in parameters)
                {
                    if (parameter != parameters.First())
                    {
                        dbcontext.Parameter.Remove(parameter); // delete all except first, should actually never happen
                        await dbcontext.SaveChangesAsync();
                    }
                }

            var p = parameters.First();
            parameterWert = p.Parameterwert;
            var alteBeschreibung = p.Parameterbeschreibung;
            // A name missing from the catalogue gets "Keine Beschreibung". That overwrites any
            // other stored description on the next read.
            var neueBeschreibung = ParameterBeschreibungDictionary.GetParameterBeschreibung(Parametername) ?? "Keine Beschreibung";
            if (neueBeschreibung != alteBeschreibung)
            {
                p.Parameterbeschreibung = neueBeschreibung;
                dbcontext.Update(p);
                await dbcontext.SaveChangesAsync();
            }
        }
        // May still be null when the row exists but its stored value is null.
        return parameterWert;
    }
    /// <summary>
    /// When the row already exists, ParameterDefault is ignored, and the description changes only
    /// if a non-null, different one is passed. With a null name or value, the method returns
    /// without touching the database.
    /// </summary>
    public static async Task SetParameter(
        TMSContext dbcontext, string Parametername, string Parameterwert, string? ParameterDefault = null,
        string? Beschreibung = null)
    {
        if (Parametername != null && Parameterwert != null)
        {
            var p = await dbcontext.Parameter.Where(p => p.Parametername == Parametername).FirstOrDefaultAsync();
            if (p == null)
            {
                p = new Parameter()
                {
                    Parametername = Parametername,
                    Parameterwert = Parameterwert,
                    ParameterDefault = ParameterDefault,
                    Parameterbeschreibung = Beschreibung ?? "Keine Beschreibung"
                };
                dbcontext.Parameter.Add(p);
                await dbcontext.SaveChangesAsync();
            }
            else
            {
                p.Parameterwert = Parameterwert;
                if (Beschreibung != null && p.Parameterbeschreibung != Beschreibung)
                    p.Parameterbeschreibung = Beschreibung;
                dbcontext.Parameter.Update(p);
                await dbcontext.SaveChangesAsync();
            }
        }
    }
}
