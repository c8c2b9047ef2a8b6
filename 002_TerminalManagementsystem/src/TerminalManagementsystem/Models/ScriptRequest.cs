namespace TerminalManagementsystem.Models;

/// <summary>
/// The content of one script brick: one member per brick id.
/// </summary>
public class ScriptRequest
{
}

/// <summary>
/// What a terminal answered to one brick.
/// </summary>
public class ScriptResponse
{
    public List<ScriptResponseField> Responses { get; set; } = new();
}

public class ScriptResponseField
{
    public string? Field { get; set; }
    public string? Value { get; set; }
}
