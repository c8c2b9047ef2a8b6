/*
 * Drives the installer window. Install requires a license from LizenzAbfrage, then sets up
 * firewall rules, a TLS curve and a SQL database with user, and finally reports on two
 * prerequisites. Remove undoes the parts chosen in DeleteOptionsDialog. Both handlers read the
 * same text boxes and report every result and error through one TLog, never by throwing.
 */
using System.Windows;
using BRIRENEX.NetzProxy.Services;
using Tools.DotNet;

namespace BRIRENEX.Konnektor.Installer;

/// <summary>
/// Interaktionslogik für Welcome.xaml
/// </summary>
public partial class Welcome : Window
{
    private readonly TLog _log;

    public Welcome()
    {
        InitializeComponent();
        // Must follow InitializeComponent, because LogTextBox exists only after the markup is
        // loaded; both handlers log through this instance.
        _log = new TLog(LogTextBox);
    }

    private async void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        // Ohne Lizenz wird nichts eingerichtet.
        var lizenzAbfrage = new LizenzAbfrage { Owner = this };
        // A cancelled dialog, or one confirmed without a Result, stops here before any system
        // change is made.
        if (lizenzAbfrage.ShowDialog() != true || lizenzAbfrage.Result is null)
        {
            _log.Log("Lizenzabfrage abgebrochen, Installation beendet.");
            return;
        }
        _log.Log($"Lizenz '{lizenzAbfrage.Result.Lizenzname}' für Kundenkennung '{lizenzAbfrage.Result.Kundenkennung}' abgerufen.");

        var website = WebsiteTextBox.Text.Trim();
        var port = PortTextBox.Text.Trim();
        try
        {
            // False means the entry already exists or the call failed, and the log cannot tell
            // which. The rule names website and website + " ICMP" must match the names
            // RemoveButton_Click deletes.
            _log.Log(await FirewallManager.SetPortRule(website, "TCP", port)
                ? $"Firewall-Regel '{website}' (TCP {port}) angelegt."
                : $"Firewall-Regel '{website}' (TCP {port}) nicht angelegt (vorhanden oder Fehler).");
            _log.Log(await FirewallManager.SetIcmpRule(website + " ICMP")
                ? $"Firewall-Regel '{website} ICMP' angelegt."
                : $"Firewall-Regel '{website} ICMP' nicht angelegt (vorhanden oder Fehler).");
            _log.Log(await FirewallManager.SetEccCurve()
                ? "TLS-Kurve 'brainpoolP256r1' aktiviert."
                : "TLS-Kurve 'brainpoolP256r1' nicht aktiviert (vorhanden oder Fehler).");

            // Mixed-mode authentication is ensured before the database and user are created. Any
            // exception in this try block skips every later step in it and is logged only as its
            // message.
            var datenbank = new SqlDatabaseManager(_log, ServerTextBox.Text.Trim());
            datenbank.EnsureMixedModeAuthentication();
            datenbank.CreateDatabaseAndUser(DatenbankTextBox.Text.Trim(), BenutzerTextBox.Text.Trim(), PasswortBox.Password);
        }
        catch (Exception ex)
        {
            _log.Log($"Fehler: {ex.Message}");
        }

        // These checks sit outside the try, so both are reported even after a failed step; they
        // only report and install nothing.
        _log.Log(DotNetHostingBundleHelper.IsHostingBundleInstalled()
            ? ".NET Hosting Bundle 9 ist installiert."
            : ".NET Hosting Bundle 9 ist nicht installiert.");
        _log.Log(WireGuardManager.IsWireGuardInstalled()
            ? $"WireGuard ist installiert ({WireGuardManager.GetWireGuardExecutablePath()})."
            : "WireGuard ist nicht installiert.");
    }

    private async void RemoveButton_Click(object sender, RoutedEventArgs e)
    {
        var optionen = new DeleteOptionsDialog { Owner = this };
        if (optionen.ShowDialog() != true || optionen.Result is null)
        {
            return;
        }

        var website = WebsiteTextBox.Text.Trim();
        try
        {
            if (optionen.Result.RegelnLoeschen)
            {
                _log.Log(await FirewallManager.DeleteRule(website, "TCP")
                    ? $"Firewall-Regel '{website}' gelöscht."
                    : $"Firewall-Regel '{website}' nicht gelöscht (nicht vorhanden oder Fehler).");
                // Deleted as ICMPv4 under the install-time name; changing the name on only one
                // side leaves the rule in place.
                _log.Log(await FirewallManager.DeleteRule(website + " ICMP", "ICMPv4")
                    ? $"Firewall-Regel '{website} ICMP' gelöscht."
                    : $"Firewall-Regel '{website} ICMP' nicht gelöscht (nicht vorhanden oder Fehler).");
            }

            if (optionen.Result.DatenbankLoeschen)
            {
                new SqlDatabaseManager(_log, ServerTextBox.Text.Trim())
                    .DeleteDatabaseAndUser(DatenbankTextBox.Text.Trim(), BenutzerTextBox.Text.Trim());
            }

            // These two options only write a log line; nothing is removed for them.
            if (optionen.Result.WebsiteLoeschen || optionen.Result.PhysikalischerOrdnerLoeschen)
            {
                _log.Log("Website und Ordner: kein Löschschritt im Installer vorhanden.");
            }
        }
        catch (Exception ex)
        {
            _log.Log($"Fehler: {ex.Message}");
        }
    }
}
