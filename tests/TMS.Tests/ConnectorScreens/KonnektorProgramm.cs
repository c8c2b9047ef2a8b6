using System.Text.Json;
using TMS.Tests.Support;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// Own database and started program, logged in as Admin; the Konnektoren and Karten grants are
/// set in the data after the login (behind the licence check that removed them).
/// </summary>
public sealed class KonnektorProgramm : IAsyncLifetime
{
    public TmsDatabase Db { get; private set; } = null!;
    public TmsProgram Programm { get; private set; } = null!;
    public HttpClient Client => Programm.Client;

    public async Task InitializeAsync()
    {
        Db = await TmsDatabase.CreateAsync();
        await Db.SetPasswordAsync("Admin", "Richtig1Passwort");
        Programm = await TmsProgram.StartAsync(Db);
        await Programm.LoginAsync("Admin", "Richtig1Passwort");
        await Db.GrantAsync("Konnektoren", "Karten");
    }

    public async Task DisposeAsync()
    {
        await Programm.DisposeAsync();
        await Db.DisposeAsync();
    }

    /// <summary>Posts form fields (a list value gives repeated keys) and reads the JSON answer.</summary>
    public async Task<JsonElement> PostJsonAsync(string pfad, params (string Name, string? Wert)[] felder)
    {
        var antwort = await PostAsync(pfad, felder);
        var text = await antwort.Content.ReadAsStringAsync();
        Assert.True(antwort.IsSuccessStatusCode, $"{pfad}: {(int)antwort.StatusCode} {text}");
        return JsonDocument.Parse(text).RootElement;
    }

    public Task<HttpResponseMessage> PostAsync(string pfad, params (string Name, string? Wert)[] felder) =>
        Client.PostAsync(pfad, new FormUrlEncodedContent(felder.Where(f => f.Wert != null).Select(f => new KeyValuePair<string, string>(f.Name, f.Wert!))));
}

public static class JsonWert
{
    public static string? Text(this JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString()) : null;
}
