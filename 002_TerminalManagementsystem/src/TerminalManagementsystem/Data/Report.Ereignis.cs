/*
 * Renders event results as self-contained HTML. Seite wraps a body with the style block and title,
 * Aktion writes one event result, and Objekt walks result objects by reflection, so new public
 * properties appear without changes here. Every value passes through E for HTML encoding before it
 * is written. GetEreignisSubReport combines a header table from EreignisBericht with one section
 * per sub-report; the public entry points differ only in the wrapper around these pieces.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reflection;
using System.Text;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// HTML-Berichte der Ereignisaktionen (Bericht-Ansicht, Download, E-Mail) im Aufbau des PDF-Berichts.
/// </summary>
public static partial class Report
{
    /// <summary>
    /// Classes OK and NOK colour the status written by Aktion; td.k styles the label column written
    /// by Zeile and Objekt.
    /// </summary>
    private const string Stil = "<style>body{font-family:Manrope,Arial,sans-serif;font-size:10pt}table{border-collapse:collapse;margin-bottom:6px}td{padding:2px 8px;vertical-align:top}td.k{font-weight:bold;width:14em}.OK{color:darkolivegreen}.NOK{color:red}</style>";

    /// <summary>Beschriftung der Kontexte, die im Konnektor, aber nicht im TMS stehen.</summary>
    public static string GetNeueKontexteLabel(JSONKonnektorContextInfos kontexte)
        => kontexte.ContextsStored > 0 ? "Neue Kontexte (im TMS übernommen)" : AttributeGetter.DisplayName<JSONKonnektorContextInfos>(nameof(JSONKonnektorContextInfos.NewContexts))!;

    /// <summary>Beschriftung der Kontexte, die nur im TMS stehen.</summary>
    public static string GetGeloeschteKontexteLabel(JSONKonnektorContextInfos kontexte)
        => kontexte.ContextsDeleted > 0 ? "Im TMS gelöschte Kontexte" : AttributeGetter.DisplayName<JSONKonnektorContextInfos>(nameof(JSONKonnektorContextInfos.ContextsOnlyInTMS))!;

    /// <summary>HTML-Teilbericht (ohne html/body) für die Bericht-Ansicht.</summary>
    public static string GetEreignisSubReport(EreignisBericht bericht)
    {
        var sb = new StringBuilder();
        sb.Append("<h4>Ereignis</h4><table>");
        Zeile(sb, "Aktionsname", bericht.Aktionsname);
        Zeile(sb, "Ereignisname", bericht.Ereignis?.Ereignisname);
        // The parameter row needs both name and value; "true" and "false" in any letter case
        // become Aktiv and Inaktiv.
        if (bericht.Parametername != null && bericht.Parameterwert != null)
        {
            Zeile(sb, bericht.Parametername, bericht.Parameterwert.ToLower() == "true" ? "Aktiv" : bericht.Parameterwert.ToLower() == "false" ? "Inaktiv" : bericht.Parameterwert);
        }
        // The event's own description is preferred; bericht.Beschreibung only fills in when the
        // event or its description is null.
        Zeile(sb, "Beschreibung", bericht.Ereignis?.Beschreibung ?? bericht.Beschreibung);
        Zeile(sb, "Benutzer", bericht.Benutzer);
        Zeile(sb, "Mandant", bericht.Mandant);
        Zeile(sb, "Gruppenname", bericht.Gruppenname);
        Zeile(sb, "Bericht erstellt am", DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
        Zeile(sb, "Ereignisse Zeit von", bericht.ZeitVon.ToString("dd.MM.yyyy HH:mm"));
        Zeile(sb, "Zeit bis", bericht.ZeitBis.ToString("dd.MM.yyyy HH:mm"));
        sb.Append("</table>");
        foreach (var unterbericht in bericht.Berichte ?? new List<EreignisUnterbericht>())
        {
            // Sub-reports without a parsed event show their timestamp and the raw Result text
            // preformatted, such as the unparsed JSON that ReportDownload stores there.
            if (unterbericht.JsonResult?.Event != null)
            {
                Aktion(sb, unterbericht.JsonResult);
            }
            else
            {
                sb.Append($"<h5>Ereignisaktion am {unterbericht.Zeitpunkt:dd.MM.yyyy HH:mm}</h5><pre>{E(unterbericht.Result)}</pre>");
            }
        }
        return sb.ToString();
    }

    /// <summary>Vollständige HTML-Datei eines Ereignisberichts.</summary>
    public static string GetEreignisReport(EreignisBericht bericht)
        => Seite(bericht.Titel ?? "Ereignisbericht", GetEreignisSubReport(bericht));

    /// <summary>HTML-Datei zu einem einzelnen Ereignisergebnis.</summary>
    public static string GetJsonReport(JSONEventResult? ergebnis, string titel, string? benutzer = null)
    {
        var sb = new StringBuilder();
        if (benutzer != null)
        {
            sb.Append($"<p>Erstellt von {E(benutzer)} am {DateTime.Now:dd.MM.yyyy HH:mm}</p>");
        }
        if (ergebnis != null)
        {
            Aktion(sb, ergebnis);
        }
        return Seite(titel, sb.ToString());
    }

    /// <summary>E-Mail-Text ohne Anhang: der Bericht ohne Stilangaben.</summary>
    public static string GetCleanMailReport(JSONEventResult? ergebnis, string titel)
    {
        var sb = new StringBuilder($"<h3>{E(titel)}</h3>");
        if (ergebnis != null)
        {
            Aktion(sb, ergebnis);
        }
        return sb.ToString();
    }

    private static string Seite(string titel, string inhalt)
        => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(titel)}</title>{Stil}</head><body><h3>{E(titel)}</h3>{inhalt}</body></html>";

    private static void Aktion(StringBuilder sb, JSONEventResult ergebnis)
    {
        var ev = ergebnis.Event!;
        // Any status other than exactly "OK" gets the NOK class, while the quoted status text
        // itself is shown encoded.
        sb.Append($"<h5>Ereignisaktion am {ev.EventTimeStamp:dd.MM.yyyy HH:mm}, Status=<span class=\"{(ev.Status == "OK" ? "OK" : "NOK")}\">\"{E(ev.Status)}\"</span></h5>");
        Objekt(sb, ev);
        // The three result lists are written in this fixed order; a null list counts as empty.
        foreach (var liste in new IEnumerable?[] { ergebnis.EventResult, ergebnis.KonnektorEventResult, ergebnis.CardEventResult })
        {
            foreach (var eintrag in liste ?? Array.Empty<object>())
            {
                Objekt(sb, eintrag);
            }
        }
    }

    /// <summary>Schreibt die gesetzten Eigenschaften eines Ergebnisobjekts als Tabelle, Unterobjekte eingerückt.</summary>
    private static void Objekt(StringBuilder sb, object? wert)
    {
        if (wert == null) return;
        sb.Append("<table>");
        // Only public instance properties are read. Indexers are skipped because GetValue would
        // need an index, and null values produce no row.
        foreach (var p in wert.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.GetIndexParameters().Length > 0) continue;
            var v = p.GetValue(wert);
            if (v == null) continue;
            // The DisplayAttribute name labels the row when present, otherwise the property name.
            string name = p.GetCustomAttribute<DisplayAttribute>()?.Name ?? p.Name;
            // Strings are tested before IEnumerable so they print as text and not as characters;
            // DateTime uses dd.MM.yyyy HH:mm and other scalars their ToString.
            if (v is string || v.GetType().IsPrimitive || v is DateTime || v is decimal || v.GetType().IsEnum)
            {
                Zeile(sb, name, v is DateTime d ? d.ToString("dd.MM.yyyy HH:mm") : v.ToString());
            }
            else if (v is IEnumerable liste)
            {
                // Collections print in one cell: strings and primitives one per line, other
                // elements as nested tables.
                sb.Append($"<tr><td class=\"k\">{E(name)}</td><td>");
                foreach (var e in liste)
                {
                    if (e is string || e.GetType().IsPrimitive) sb.Append(E(e.ToString())).Append("<br />");
                    else Objekt(sb, e);
                }
                sb.Append("</td></tr>");
            }
            else
            {
                sb.Append($"<tr><td class=\"k\">{E(name)}</td><td>");
                Objekt(sb, v);
                sb.Append("</td></tr>");
            }
        }
        sb.Append("</table>");
    }

    private static void Zeile(StringBuilder sb, string name, string? wert)
        => sb.Append($"<tr><td class=\"k\">{E(name)}</td><td>{E(wert)}</td></tr>");

    /// <summary>
    /// Null becomes an empty string, so missing values give empty cells.
    /// </summary>
    private static string E(string? s) => WebUtility.HtmlEncode(s ?? string.Empty);
}
