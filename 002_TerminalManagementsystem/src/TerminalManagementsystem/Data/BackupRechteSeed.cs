/*
 * Defines the fixed permission rows for the Backup function: four Berechtigung entries, Read,
 * Create, Change and Delete, with ids -1 to -4. Funktionen lists their Funktion names in that same
 * order.
 */
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Rechte der Funktion Backup als feste Einträge.
/// </summary>
public static class BackupRechteSeed
{
    public const string Funktionsname = "Backup";
    public const string Administrator = "Administrator";

    public static IReadOnlyList<Berechtigung> Berechtigungen { get; } = [
        new() { BerechtigungId = -1, Funktionsname = Funktionsname, Funktion = "Read" },
        new() { BerechtigungId = -2, Funktionsname = Funktionsname, Funktion = "Create" },
        new() { BerechtigungId = -3, Funktionsname = Funktionsname, Funktion = "Change" },
        new() { BerechtigungId = -4, Funktionsname = Funktionsname, Funktion = "Delete" }
    ];

    public static IReadOnlyList<string> Funktionen { get; } = [.. Berechtigungen.Select(berechtigung => berechtigung.Funktion)];
}
