namespace BRIRENEX.Konnektor.Installer;

// Stands in for TLog (Installer/TLog.cs), which writes to a WPF TextBox that net10.0 does not have.
// Only SqlDatabaseManager's constructor needs the type; the tests pass null, which that class allows.
public class TLog
{
    public void Log(string message) { }
}
