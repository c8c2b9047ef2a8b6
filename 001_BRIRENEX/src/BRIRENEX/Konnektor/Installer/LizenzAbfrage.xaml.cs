/*
 * Collects user, password, customer ID and installation in a modal window, prefilling any values
 * passed in, and on OK asks LizenzApi for the customer's values. An error from that call is shown
 * and keeps the window open. Otherwise the returned license data is serialized to JSON and stored
 * in Result, together with the returned customer ID, key, installation and license name, before
 * the window closes with a true DialogResult. Cancel clears Result.
 */
using System.Text.Json;
using System.Windows;

namespace BRIRENEX.Konnektor.Installer
{
    /// <summary>
    /// Interaktionslogik für LizenzAbfrage.xaml
    /// </summary>
    public partial class LizenzAbfrage : Window
    {
        public CredentialsResult? Result { get; private set; }

        public LizenzAbfrage(string? benutzer = null, string? kundenkennung = null, string? installation = null, string? passwort = null)
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(benutzer))
            {
                UserTextBox.Text = benutzer;
            }

            if (!string.IsNullOrEmpty(kundenkennung))
            {
                CustomerIdTextBox.Text = kundenkennung;
            }

            if (!string.IsNullOrEmpty(installation))
            {
                InstallationTextBox.Text = installation;
            }

            if (!string.IsNullOrEmpty(passwort))
            {
                PasswordInputBox.Password = passwort;
            }

            // Focus is set on Loaded rather than here, once the window and its controls are shown.
            Loaded += (_, _) => SetInitialFocus();
        }

        /// <summary>
        /// Picks the first field still needing input: with a user but no password, focus goes to
        /// the password box; with both filled, it goes to the customer ID.
        /// </summary>
        private void SetInitialFocus()
        {
            if (string.IsNullOrWhiteSpace(UserTextBox.Text))
            {
                UserTextBox.Focus();
                return;
            }

            if (string.IsNullOrEmpty(PasswordInputBox.Password))
            {
                PasswordInputBox.Focus();
                return;
            }

            CustomerIdTextBox.Focus();
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string user = UserTextBox.Text.Trim();
            string passwort = PasswordInputBox.Password;
            string kundenKennung = CustomerIdTextBox.Text.Trim();
            // A blank or whitespace-only installation is passed on as null instead of an empty
            // string.
            string? installation = string.IsNullOrEmpty(InstallationTextBox.Text.Trim()) ? null : InstallationTextBox.Text.Trim();
            string? licenseFile = null;

            // Customer ID and installation may stay empty; only user and password are required.
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(passwort))
            {
                MessageBox.Show(this, "Bitte mindestens Benutzer und Passwort ausfüllen.", "Fehlende Angaben", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var api = new LizenzApi();
            var rueckgabe = await api.getCustomerValues(user, passwort, kundenKennung, installation);

            if (rueckgabe.Error != null)
            {
                MessageBox.Show(this, rueckgabe.Error.Errormessage, "Rückgabe Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                licenseFile = JsonSerializer.Serialize(rueckgabe.LicenceFile);
            }
            catch(Exception exception)
            {
                MessageBox.Show(this, exception.Message, "Lizenzserialisierung Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after a serialization error too, so the dialog then still closes with
                // success and a null license file.
                Result = new CredentialsResult(null, null, rueckgabe.Kundenkennung, rueckgabe.Kundenschluessel, rueckgabe.Installation, rueckgabe.LicenceName, licenseFile);
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            DialogResult = false;
        }
    }
}
