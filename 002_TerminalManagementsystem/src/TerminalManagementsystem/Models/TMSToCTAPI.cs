namespace TerminalManagementsystem.Models;

/// <summary>
/// Reply from a card terminal to a broadcast. Every field is nullable, so callers must handle
/// absent values.
/// </summary>
public class CardterminalBCResponse
{
    public string? protocollVersion { get; set; }

    /// <summary>
    /// The IP-address of the card terminal
    /// </summary>
    public string? ipAddress { get; set; }

    /// <summary>
    /// The MAC-address of the card terminal
    /// </summary>
    public string? macAddress { get; set; }

    /// <summary>
    /// The SICT name of the card terminal
    /// </summary>
    public string? sicctTerminalname { get; set; }

    /// <summary>
    /// The TCP port of the card terminal
    /// </summary>
    public int? tcpPort { get; set; }
}

/// <summary>
/// Each field exists in both camelCase and PascalCase. System.Text.Json matches names
/// case-sensitively by default, so a value lands only in the property with its exact spelling, and
/// readers must check both.
/// </summary>
public class CTAPIHeader
{
    public string? msgId { get; set; }

    public string? MsgId { get; set; }

    public string? inReplyToId { get; set; }

    public string? InReplyToId { get; set; }

    public string? sessionId { get; set; }

    public string? SessionId { get; set; }
}

/// <summary>
/// Same double spelling as the header. When deserialized with System.Text.Json, payload typed as
/// object becomes a JsonElement and needs a second deserialization into the concrete request or
/// response type.
/// </summary>
public class CTAPIMessage
{
    public CTAPIHeader? header { get; set; }

    public CTAPIHeader? Header { get; set; }

    public string? payloadType { get; set; }

    public string? PayloadType { get; set; }

    public object? payload { get; set; }

    public object? Payload { get; set; }
}

public class CTAPILoginRequest
{
    /// <summary>
    /// The username for the login on the card terminal
    /// </summary>
    public string? username { get; set; }

    /// <summary>
    /// The current password for the role chosen
    /// </summary>
    public string? password { get; set; }

    /// <summary>
    /// The flag indicates if (true) the current session on the card terminal will be force closed, default is false
    /// </summary>
    public bool? forceLogin { get; set; }
}

public class CTAPILoginResponse
{
    public string? error { get; set; }

    /// <summary>
    /// The session id for the current logged in role on the card terminal
    /// </summary>
    public string? sessionId { get; set; }
}

public class CTAPIApiVersion
{
    /// <summary>
    /// The API version
    /// </summary>
    public string apiVersion { get; set; }
}

public class CTAPISetLoginCredentialsRequest
{
    /// <summary>
    /// The kartenterminal role
    /// </summary>
    public string? username { get; set; }

    /// <summary>
    /// The current administrator pin
    /// </summary>
    public string? adminPassword { get; set; }

    public string? passwordType { get; set; }

    /// <summary>
    /// The old pin. Can be null, if adminPassword is set.
    /// </summary>
    public string? passwordUser { get; set; }

    /// <summary>
    /// The new pin for the role
    /// </summary>
    public string? newPassword { get; set; }
}

public class CTAPIFactoryResetRequest
{
    /// <summary>
    /// The administrator pin of the card terminal
    /// </summary>
    public string? adminPassword { get; set; }
}

public class CTAPISetLoginCredentialsResponse
{
    public string? error { get; set; }
}
