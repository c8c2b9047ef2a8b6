/// <summary>
/// Mutable data holder: optional subnet and mandant strings plus anzKtsOnline and anzKtsOffline
/// counts.
/// </summary>
public class subnetSpec
{

    public string? subnet { get; set; }
    public string? mandant { get; set; }
    public int anzKtsOnline { get; set; }
    public int anzKtsOffline { get; set; }
}
