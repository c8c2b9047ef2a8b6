/*
 * Shows a modal dialog of four checkboxes for what to delete, optionally preset by the
 * constructor. On confirm it packs their states into a DeleteOptionsResult, read from Result after
 * the dialog closes; cancel leaves Result null.
 */
namespace BRIRENEX.Konnektor.Installer;

public partial class DeleteOptionsDialog
{
    public DeleteOptionsResult? Result { get; private set; }

    /// <summary>
    /// A null argument leaves that checkbox at the state set in the XAML; only a supplied value
    /// overrides it.
    /// </summary>
    public DeleteOptionsDialog(
        bool? websiteLoeschen = null,
        bool? physikalischerOrdnerLoeschen = null,
        bool? datenbankLoeschen = null,
        bool? regelnLoeschen = null)
    {
        InitializeComponent();

        if (websiteLoeschen.HasValue)
        {
            DeleteWebsiteCheckBox.IsChecked = websiteLoeschen.Value;
        }

        if (physikalischerOrdnerLoeschen.HasValue)
        {
            DeletePhysicalFolderCheckBox.IsChecked = physikalischerOrdnerLoeschen.Value;
        }

        if (datenbankLoeschen.HasValue)
        {
            DeleteDatabaseCheckBox.IsChecked = datenbankLoeschen.Value;
        }

        if (regelnLoeschen.HasValue)
        {
            DeleteRegelnCheckBox.IsChecked = regelnLoeschen.Value;
        }
    }

    private void ConfirmButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so comparing with true turns an unset or indeterminate box
        // into false.
        Result = new DeleteOptionsResult(
            DeleteWebsiteCheckBox.IsChecked == true,
            DeletePhysicalFolderCheckBox.IsChecked == true,
            DeleteDatabaseCheckBox.IsChecked == true,
            DeleteRegelnCheckBox.IsChecked == true);
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        Result = null;
        DialogResult = false;
    }
}
