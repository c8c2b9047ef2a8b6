/*
 * Starts the installer by opening the Welcome window at application startup, and declares plain
 * data types for the installer's settings export, the licence lookup and the delete choices.
 * Export groups the website, database and licence settings together with an OEM logo string.
 * LicenceCustomerValuesResponse repeats the licence fields and carries an Error object next to
 * them. CredentialsResult and DeleteOptionsResult are immutable records. The classes hold only
 * settable properties with no checks, so any string left unset stays null.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.Json;
using System.Windows;
using Tools.Shell;

namespace BRIRENEX.Konnektor.Installer
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Checks the current Windows identity for membership in the built-in Administrators role,
        /// and disposes the identity once the check is done.
        /// </summary>
        private bool IsRunningAsAdministrator()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Startup handler that only creates and shows the Welcome window, so Welcome is the first
        /// window the user sees.
        /// </summary>
        private async void Application_Startup(object sender, StartupEventArgs e)
        {
           new Welcome().Show();
        }
    }

    /// <summary>
    /// Wrapper-Klasse für den Export
    /// </summary>
    class Export
    {
        public string OEMLogo { get; set; }
        public ExportWebsite WebsiteEinstellungen { get; set; }
        public ExportDatenbank DatenbankEinstellungen { get; set; }
        public ExportLizenz Lizenz { get; set; }
    }

    class ExportWebsite
    {
        public string Website { get; set; }
        public string Port { get; set; }
        public string PhysPfad { get; set; }
        public string LogPfad {  get; set; }
    }

    class ExportDatenbank
    {
        public string Server { get; set; }
        public string Datenbank { get; set; }
        public string Benutzer { get; set; }
        public string Passwort { get; set; }
    }

    /// <summary>
    /// Lizenz-Klasse für den Export
    /// </summary>
    public class ExportLizenz
    {
        public string Kundenkennung { get; set; }
        public string Installation { get; set; }
        public string Kundenschluessel { get; set; }
        public string Lizenzname { get; set; }
        public string Lizenzdatei { get; set; }
    }

    /// <summary>
    /// Bundles the database login with the licence fields in one immutable value; the record is
    /// positional, so argument order decides which field each value lands in.
    /// </summary>
    public sealed record CredentialsResult(string Benutzer, string Passwort, string Kundenkennung, string Kundenschluessel, string Installation, string Lizenzname, string Lizenzdatei);

    public class Error
    {
        public string Errormessage { get; set; }
        public int Errorcode { get; set; }
    }

    public class GetAuthTokenRequest
    {
        public GetAuthTokenRequest()
        {
        }

        public string Kundenkennung { get; set; }
        public string Installation { get; set; }
    }

    public class LizenzDatei
    {
        public string PackageToken { get; set; }
        public string CardterminalToken { get; set; }
    }

    public class LicenceCustomerValuesResponse
    {
        public string Kundenkennung { get; set; }
        public string Installation { get; set; }
        public string Kundenschluessel { get; set; }
        public string LicenceName { get; set; }
        public LizenzDatei LicenceFile { get; set; }
        public Error Error { get; set; }
    }

    /// <summary>
    /// Four independent flags for what to remove: the website, the physical folder, the database
    /// and the rules.
    /// </summary>
    public sealed record DeleteOptionsResult(bool WebsiteLoeschen, bool PhysikalischerOrdnerLoeschen, bool DatenbankLoeschen, bool RegelnLoeschen);
}
