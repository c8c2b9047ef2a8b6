namespace TerminalManagementsystem.Data
{
    public partial class ConfigurationExecution
    {
    }
}
