/*
 * Looks up a card's status by its ICCSN at one of two HTTP endpoints, chosen by which digit
 * sequence the ICCSN contains, and maps both JSON answers to ApiCheckCard. On failure the result
 * is null and a message is left in a static field that getErrorMessage reads afterwards. A
 * successful call leaves that field unchanged.
 */
using System.Net;
using System.Text.Json;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Fragt den Status einer Karte anhand ihrer ICCSN beim zuständigen Kartendienst ab.
/// </summary>
public static class APICheckCard
{
    // Settings CardCheck:KmsUrl / CardCheck:CmsUrl (environment CardCheck__KmsUrl / CardCheck__CmsUrl) point at another service.
    private static string addr = Environment.GetEnvironmentVariable("CardCheck__KmsUrl") ?? "https://kms.card-check.example/KMS/Checkcard";
    private static string addrOrga = Environment.GetEnvironmentVariable("CardCheck__CmsUrl") ?? "https://cms.card-registry.example/cms/card/check";
    /// <summary>
    /// Shared by all callers; holds the last failure message until another failure overwrites it.
    /// </summary>
    private static string? _errormessage = null;

    public static ApiCheckCard? getSmcKtstatus(string? iccsn)
    {
        ApiCheckCard? result = null;
        var client = new WebClient();
        try {
            var url = string.Empty;
            if (iccsn == null) {
                _errormessage = "ICCSN-Karten nicht gefunden";
                return result;
            }
            // Contains matches the digit sequence anywhere in the ICCSN, not only at its start,
            // and this branch is tested before the second one.
            if (iccsn.Contains("8027600360") || iccsn.Contains("8027688360")) {
                url = addr + "?iccsn=" + Uri.EscapeDataString(iccsn);
                var stream = client.OpenRead(url);
                var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                result = JsonSerializer.Deserialize<ApiCheckCard>(json);
                stream.Close();
                reader.Close();
            }
            else if (iccsn.Contains("8027600355") || iccsn.Contains("8027688355")) {
                url = addrOrga + "?user=example-user&iccsn=" + Uri.EscapeDataString(iccsn);
                var stream = client.OpenRead(url);
                var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                var orga = JsonSerializer.Deserialize<ApiCheckCardOrga>(json);
                // A JSON body of null makes orga null, so the dereference throws and the catch
                // records that message.
                result = new ApiCheckCard { ICCSN = iccsn, Status = orga!.status };
                stream.Close();
                reader.Close();
            }
            else {
                _errormessage = "Unbekannte Karte";
            }
        }
        catch (Exception exception) {
            // Network, HTTP and JSON errors all end here and only record the message; the method
            // then returns result as it stands.
            _errormessage = exception.Message;
        }
        return result;
    }

    public static string? getErrorMessage()
    {
        return _errormessage;
    }
}
